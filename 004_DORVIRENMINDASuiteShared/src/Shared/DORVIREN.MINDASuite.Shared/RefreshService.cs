using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    /// <summary>
    /// A service that fires events to let any listeners know a refresh was started, successful, or fail.
    ///
    /// NOTE: Start(), Suspend(), and Resume() may called by any system/component, but should be used primarily by the primary "upload" that the refresh logic is based on.
    /// </summary>
    public interface IRefreshService
    {
        #region Events

        /// <summary>
        /// Fires when a refresh has started
        /// </summary>
        event Action RefreshStart;

        /// <summary>
        /// Fires when a refresh has completed successfully
        /// </summary>
        event Action RefreshSuccess;

        /// <summary>
        /// Fires when a refresh has failed
        /// </summary>
        event Action<string> RefreshFail;

        #endregion

        #region Methods

        /// <summary>
        /// Trigger the refresh process.
        /// This method is only useful for the initial/primary refresh.
        /// For anything other calls, please use either the Suspend() or Resume() methods.
        /// </summary>
        void Start();

        /// <summary>
        /// Suspends the refresh proccess and prevents a new refresh to be started by the Start() method or resumed manually. Use a try/finally and wrap the Resume() call in the finally to ensure the process has been resumed.
        /// </summary>
        void Suspend();

        /// <summary>
        /// Resume a suspended refresh proccess.
        /// </summary>
        void Resume();

        #endregion
    }
}
