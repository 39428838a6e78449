/*
 * Carries the outcome of a sign-in attempt as three flags: cancelled, rejected credentials and
 * exception. They are set once in the constructor and are read-only afterwards.
 */
using System;

namespace DORVIREN.MINDASuite.Core.Android.Utilities.Events
{
    public class SignInCompletedEventArgs : EventArgs
    {
        #region [ Constructors ]
        public SignInCompletedEventArgs(bool cancelled, bool badAuth, bool exception)
        {
            Cancelled = cancelled;
            BadAuth = badAuth;
            Exception = exception;
        }
        #endregion [ Constructors ]
        #region [ Properties ]
        public bool Cancelled { get; private set; }
        public bool BadAuth { get; private set; }
        public bool Exception { get; private set; }
        #endregion [ Properties ]
    }
}
