// Stand-in of the Android host: Android.Runtime (JNI handle types and binding attributes).
// There is no Java VM here; handles are always zero and the attributes only mark code.
namespace Android.Runtime
{
    /// <summary>
    /// Only DoNotTransfer exists in this stub; Xamarin.Android also defines TransferLocalRef and
    /// TransferGlobalRef.
    /// </summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
