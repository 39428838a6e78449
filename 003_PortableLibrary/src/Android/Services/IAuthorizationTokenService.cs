/*
 * Contract for holding an access token, refresh token and expiry, with an AutoResetEvent that
 * waiting callers can block on, releasing one waiter per signal.
 */
using System;
using System.Threading;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    public interface IAuthorizationTokenService
    {
        AutoResetEvent AccessTokenSet { get; }
        
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime ExpiryDate { get; set; }

        void Invalidate();
        void Delete();
    }
}
