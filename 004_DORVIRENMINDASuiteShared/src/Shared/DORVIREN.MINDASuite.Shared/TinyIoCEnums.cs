/*
 * Choices for what resolution does when a name or type isn't registered.
 */
namespace TinyIoC
{
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution = 0,
        Fail = 1
    }

    public enum UnregisteredResolutionActions
    {
        AttemptResolve = 0,
        Fail = 1,
        GenericsOnly = 2
    }
}
