/*
 * Gives static entry points that log a verbose message and pass an action to the platform-specific
 * subclass resolved from IoC, which runs it on the UI thread or a background thread. Whether the
 * call waits for the action, and which thread actually runs it, depend entirely on that subclass.
 */
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// <para>Runs actions on the UI thread or on a background thread</para>
    /// <para>The platform specific implementation is resolved through IoC</para>
    /// </summary>
    public abstract class ThreadHelper
    {
        #region - Methods (public) -

        public static void RunOnUiThread(Action action)
        {
            LogHelper.Verbose("ThreadHelper", "Run on ui thread called");
            // The call fails if no ThreadHelper subclass has been registered with IoC before this
            // point.
            _instance.RunOnUiThreadImplementation(action);
        }

        public static void RunOnBackgroundThread(Action action)
        {
            LogHelper.Verbose("ThreadHelper", "Run on background thread called");
            _instance.RunOnBackgroundThreadImplementation(action);
        }
        #endregion

        #region - Methods (private) -

        protected abstract void RunOnUiThreadImplementation(Action action);

        protected abstract void RunOnBackgroundThreadImplementation(Action action);

        #endregion

        #region - Properties (private) -

        /// <summary>
        /// Resolved from IoC on every access rather than cached, so each call reflects the current
        /// registration.
        /// </summary>
        private static ThreadHelper _instance => IoC.Get<ThreadHelper>();

        #endregion
    }
}
