using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    /// <summary>
    /// A service that wraps system date/time calls, to avoid direct calls and instead add indirection.
    /// </summary>
    public class TemporalService
    {
        #region Methods

        /// <summary>
        /// Gets the current local date and time.
        /// </summary>
        /// <returns>The current local date and time.</returns>
        public virtual DateTime Now()
        {
            return DateTime.Now;
        }

        #endregion
    }
}
