#pragma warning disable 1591 //ignore missing XML comment warnings

namespace TinyIoC
{
    /// <summary>
    /// Indicates behaviour when a particular result is not available on resolution.
    /// 
    /// AttemptUnnamedResolution - If the requested named resolution fails, attempt an unnamed resolution.
    /// Fail - Do not attempt to resolve.
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }

    /// <summary>
    /// Indicates whether an item should continue to be constructed if it has
    /// dependencies that cannot be automatically resolved.
    /// 
    /// AttemptResolve - Attempt construction regardless of whether the dependency can be resolved.
    /// Fail - Do not construct the item and throw an exception.
    /// GenericsOnly - Attempt auto resolution if the item is a concrete generic type only.
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}

#pragma warning restore 1591 //ignore missing XML comment warnings
