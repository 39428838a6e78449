// Stand-in of the Android host: namespaces the app names in using lines
// without using any of their types. Each holds an internal marker so the using lines compile.
namespace Android.Animation { internal static class Marker { } }
namespace Android.Database { internal static class Marker { } }
namespace Android.Icu.Util { internal static class Marker { } }
namespace Android.Nfc { internal static class Marker { } }
namespace Android.Speech { internal static class Marker { } }
namespace Android.Systems { internal static class Marker { } }
namespace Android.Text.Style { internal static class Marker { } }
namespace Android.Text.Util { internal static class Marker { } }
namespace Android.Views.Accessibility { internal static class Marker { } }
namespace AndroidX.AppCompat.App { internal static class Marker { } }
namespace AndroidX.Core.App { internal static class Marker { } }
namespace AndroidX.Fragment.App { internal static class Marker { } }
namespace Java.Interop { internal static class Marker { } }
namespace Xamarin.Android.Net { internal static class Marker { } }
