// Stand-in of the Android host: Android.App.Application. Android.Host.ActivityStack.Launch
// creates the app's [Application] class, sets Application.Context and calls OnCreate.
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public static Context Context { get; internal set; }

        internal string Package { get; set; }

        public override string PackageName => Package;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }
}
