using System;
using System.Threading.Tasks;
using Android.OS;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Utilities
{
    /// <summary>Runs work on the app's main (UI) looper or on the thread pool.</summary>
    public class AndroidThreadHelper : ThreadHelper
    {
        private readonly Handler _mainHandler = new Handler(Looper.MainLooper);

        protected override void RunOnUiThreadImplementation(Action action)
        {
            _mainHandler.Post(action);
        }

        protected override void RunOnBackgroundThreadImplementation(Action action)
        {
            Task.Run(action);
        }
    }
}
