/********************************************************************************
* AccountManagerHelper.cs
* 
* This class assists with getting the authentication token from the 
* MINDA account activity. In a synchronous call. It does this by using the async 
* methods in the Account Manager [GetAuthToken] and [AddAccount]. It wraps the result
* in an account manager result to indicate that the process was cancelled.
* When the result returns i.e. on user
* cancel or on authentication the result is trapped in a task in the [GetAuthToken] method.
* A result is passed to the 'ProcessAccoutManagerResult'. Now. If the process was cancelled
* it will call the activity reset method. This is when certain cancel circumstances
* require you to close the activity e.g. after an authorisation failed
* but they want to cancel. The activity is killed and started as the top of the
* stack.
********************************************************************************/
using System;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using DORVIREN.MINDASuite.Core.Android.Services;
using DORVIREN.MINDASuite.Core.Android.Utilities.Events;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using Java.Util.Concurrent;

namespace DORVIREN.MINDASuite.Core.Android.Utilities
{
    /// <summary>
    /// Runs sign-in through the Android AccountManager. It finds the first account of a fixed type
    /// and asks that account's authenticator for a token. If no account exists it can ask the
    /// authenticator to add one, then copies the returned token fields into the token service and
    /// the application settings. Each AccountManager request goes through
    /// GetResultAsyncWithCancelledCatch, which waits on a background task for up to five minutes
    /// and turns a cancelled request into an AccountManagerResult instead of an error.
    /// ProcessAccountManagerResult and ProcessBundleResult then retry, launch the authenticator's
    /// intent, relaunch ResetActivity on cancel, or store the tokens. Most outcomes end in
    /// SignInCompleted, so subscribe to it first, and set ResetActivity before any cancel that may
    /// be handled.
    /// </summary>
    public class AccountManagerHelper
    {
        #region [ Constructors ]

        /// <summary>
        /// The AccountManager instance comes from the application context rather than from an
        /// activity, so the helper does not hold any one activity alive.
        /// </summary>
        public AccountManagerHelper(IAuthorizationTokenService tokenService, ICredentialsService credentialsService, MindaApplicationSettings applicationSettings)
        {
            global::Android.Util.Log.Info(TAG(null), "Creating Account Manager Helper");
            _tokenService = tokenService;
            _applicationSettings = applicationSettings;
            _credentialsService = credentialsService;
            _accountManager = AccountManager.Get(Application.Context);
        }

        #endregion [ Constructors ]

        #region [ Properties ]

        /// <summary>
        /// The activity type started with ClearTop when a cancel is handled. It must be set before
        /// ProcessAccountManagerResult reaches that branch, because the Intent is built from it.
        /// </summary>
        public Type ResetActivity { get; set; }
        #endregion [ Properties ]

        #region [ Events ]

        /// <summary>
        /// Raised with three flags (cancelled, badAuth, exception); all three false means the
        /// tokens were stored. It may be raised from the background continuation rather than from
        /// the caller's thread.
        /// </summary>
        public event EventHandler<SignInCompletedEventArgs> SignInCompleted;

        #endregion [ Events ]

        #region [ Variables ]

        /// <summary>
        /// Counted in minutes where it is used, so each AccountManager wait blocks a pool thread
        /// for at most five minutes.
        /// </summary>
        private const int _timeout = 5;
        private ICredentialsService _credentialsService;
        private IAuthorizationTokenService _tokenService;
        private MindaApplicationSettings _applicationSettings;
        private AccountManager _accountManager;
        #endregion [ Variables ]

        #region [ Methods ]

        public Account GetAccount()
        {
            // When several accounts of this type exist, only the first is used by every method
            // here.
            var accounts = _accountManager.GetAccountsByType("nz.co.minda");
            if (accounts.Length == 0)
            {
                return null;
            }
            LogHelper.Info(TAG(null), string.Format("MINDA account: {0}", accounts[0].Name));
            return accounts[0];
        }

        /// <summary>
        /// Returns null rather than throwing when the device has no matching account.
        /// </summary>
        public string GetAccountName()
        {
            var account = GetAccount();
            if (account == null)
            {
                return null;
            }
            return account.Name;
        }

        /// <summary>
        /// Gets the authentication token.
        /// </summary>
        /// <returns>The authentication token.</returns>
        /// <param name="activity">Activity.</param>
        /// <param name="tokenType">Token type.</param>
        /// <param name="promptForAccount">If set to <c>true</c> prompt for account.</param>
        /// <param name="handleCancelled">If set to <c>true</c> handle cancelled.</param>
        public void GetAuthToken(Activity activity, AuthTokenType tokenType, bool promptForAccount, bool handleCancelled)
        {

            Account account;

            account = GetAccount();
            // With no account and promptForAccount false, the flow falls through to the else
            // branch below and reports badAuth.
            if (account == null)
            {
                if (promptForAccount)
                {
                    PromptForAccount(activity, tokenType);
                    return;
                }
            }
            // If the device has account try to get the auth token
            if (account != null)
            {
                LogHelper.Info(TAG(activity), "Asking for MINDA for auth token");
                try
                {
                    // The call only starts the request. The wait and the handling run later in the
                    // continuation, so this method returns before any result and reports through
                    // SignInCompleted.
                    _accountManager.GetAuthToken(account, tokenType.Key, GenerateOptionsBundle(tokenType), activity, null, null)
                        .GetResultAsyncWithCancelledCatch(_timeout, TimeUnit.Minutes)
                        .ContinueWith(t => ProcessAccountManagerResult(t, activity, tokenType, promptForAccount, handleCancelled));                       
                }
                catch (Exception e)
                {
                    LogHelper.Error(TAG(activity), "Failed to get auth token {0}", e);
                    // Only failures thrown while starting the request reach this catch. Failures
                    // during the wait come back as a faulted task in ProcessAccountManagerResult.
                    OnSignInCompleted(false, false, true);
                }
            }
            else
            {
                // Reached only when there is no account and prompting is off. It is reported as
                // badAuth, not as cancelled.
                OnSignInCompleted(false, true, false);
            }
        }

        /// <summary>
		/// This will launch the prompt for account activity.
		/// </summary>
		/// <param name="activity">Activity.</param>
		/// <param name="authTokenType">Auth token type.</param>
		private void PromptForAccount(Activity activity, AuthTokenType authTokenType)
        {
            LogHelper.Info(TAG(activity), "Requesting a new account");
            LogHelper.Verbose(TAG(activity), "token type is null {0}", (authTokenType == null).ToString ());
            LogHelper.Verbose(TAG(activity), "activity is null {0}", (activity == null).ToString ());
            LogHelper.Verbose(TAG(activity), "token service is null {0}", (_tokenService == null).ToString ());

            
			// AddAccount is given the token type so the authenticator can return a token in the
			// same bundle. The continuation hard-codes promptForAccount and handleCancelled to
			// true, so cancelling the add-account screen always relaunches ResetActivity.
			_accountManager.AddAccount("nz.co.minda", authTokenType.Key, null, GenerateOptionsBundle(authTokenType), activity, null, null)
				.GetResultAsyncWithCancelledCatch(_timeout, TimeUnit.Minutes)
				.ContinueWith(t => ProcessAccountManagerResult(t, activity, authTokenType, true, true));
        }

        /// <summary>
        /// Removing an account does nothing when none exists. With a token type, it then starts a
        /// fresh sign-in that prompts for a new account.
        /// </summary>
        public void DeleteAccount(Activity activity, AuthTokenType authTokenType)
        {
            var account = GetAccount();
            if (account == null)
            {
                return;
            }
            // The continuation does not inspect the removal task, so GetAuthToken runs even if the
            // removal failed or timed out. With no account left it goes to PromptForAccount.
            _accountManager.RemoveAccount(account, null, null).GetResultAsync(_timeout, TimeUnit.Minutes)
                           .ContinueWith(t => { if (authTokenType != null) GetAuthToken(activity, authTokenType, true, false); });
        }

        private void ProcessAccountManagerResult(Task<AccountManagerResult> result, Activity activity, AuthTokenType tokenType, bool promptForAccount, bool handleCancelled)
        {
            // an exception has occurred on the previous task that was ran
            //<Task<TResult>.IsFaulted> Gets whether this Task has completed due to an unhandled exception.
            //<Task<TResult>.IsCanceled> Gets whether this Task instance has completed execution due to being canceled. 
            if (result.IsFaulted || result.IsCanceled)
            {
                // A faulted task covers a timeout, an authenticator error, or any other non-cancel
                // exception rethrown by GetResultAsyncWithCancelledCatch. All of these are
                // reported as exception.
                OnSignInCompleted(false, false, true);
                return;
            }
            // Here the task succeeded but the AccountManager future reported cancellation, usually
            // because the user backed out of the authenticator's screen.
            if (result.Result.IsCancelled)
            {
                LogHelper.Verbose(TAG (activity), "Cancelled");
                
                if (handleCancelled)
                {
                    // When we relaunch this activity (the current activity) the application
                    // will be killed and rebirthed.
                    LogHelper.Verbose(TAG (activity), "Relaunching to close");
                    // ClearTop brings an existing ResetActivity instance to the front and removes
                    // the activities above it. The "Finish" extra tells it why it was started.
                    var intent = new Intent(activity, ResetActivity);
                    intent.AddFlags(ActivityFlags.ClearTop);
                    var bundle = new Bundle();
                    bundle.PutBoolean("Finish", true);
                    intent.PutExtras(bundle);
                    activity.StartActivity(intent);
                    // The current activity is finished after the relaunch, and no SignInCompleted
                    // is raised on this path.
                    activity.Finish();
                }
                else
                {
                    // Without relaunch handling, the cancel is reported to subscribers with only
                    // the cancelled flag set.
                    OnSignInCompleted(true, false, false);
                }
            }
            else
            {
                // A non-cancelled result carries the authenticator's bundle, which is never null
                // on this path because the wrapper sets it from GetResult.
                ProcessBundleResult(result.Result.Result, activity, tokenType, promptForAccount, handleCancelled);
            }
        }

        /// <summary>
        /// The bundle keys are checked in a fixed order: RETRY, then EXCEPTION, then "intent", then
        /// the token fields. A bundle holding several of these keys is handled by the first match
        /// only.
        /// </summary>
        private void ProcessBundleResult(Bundle bundle, Activity activity, AuthTokenType tokenType, bool promptForAccount, bool handleCancelled)
        {
            LogHelper.Verbose(TAG(activity), "===Bundle keys===");
            foreach (var key in bundle.KeySet())
            {
                LogHelper.Verbose(TAG(activity), key);
            }
            LogHelper.Verbose(TAG(activity), "======");

            if (bundle.ContainsKey(AuthenticationItem.RETRY))
            {
                LogHelper.Verbose(TAG(activity), "RETRY");
                // Retrying calls GetAuthToken again with the same flags. It keeps looping for as
                // long as the authenticator keeps returning RETRY.
                GetAuthToken(activity, tokenType, promptForAccount, handleCancelled);
            }
            else if (bundle.ContainsKey(AuthenticationItem.EXCEPTION))
            {
                LogHelper.Error(TAG(activity), "Recieved exception message {0}", bundle.GetString(AuthenticationItem.EXCEPTION));

                // If the BAD_AUTH key is present, the event reports badAuth; otherwise it reports
                // exception. Exactly one of the two flags is set.
                var badAuth = bundle.ContainsKey(AuthenticationItem.BAD_AUTH);
                OnSignInCompleted(false, badAuth, !badAuth);
            }
            else if (bundle.ContainsKey("intent"))
            {
                // The authenticator needs user input. Its intent is started, and the result will
                // not arrive through this request, so no event is raised here.
                LogHelper.Verbose(TAG(activity), "Has Intent");
                var intent = (Intent)bundle.Get("intent");
                LogHelper.Verbose(TAG(activity), "Intent Action {0}", intent.Action);
                activity.StartActivity(intent);
            }
            else
            {
                // we can the token from the property supplied from the Result

                var accountType = bundle.GetString("accountType");
                var bundleAccountName = bundle.GetString("authAccount");
                var accessToken = bundle.GetString(AuthenticationItem.ACCESS_TOKEN);
                var userDisplayName = bundle.GetString(AuthenticationItem.ACCOUNT_DISPLAY_NAME);
                var userId = bundle.GetString(AuthenticationItem.ACCOUNT_USER_ID);
                var refreshToken = bundle.GetString(AuthenticationItem.REFRESH_TOKEN);
                // The stored long is read as .NET ticks by this DateTime constructor. A missing
                // key gives 0 ticks, which is DateTime.MinValue.
                var expiryDate = new DateTime(bundle.GetLong(AuthenticationItem.EXPIRY_DATE));

                LogHelper.Verbose(TAG(activity), "Accont Type {0}", accountType);
                LogHelper.Verbose(TAG(activity), "Account Name {0}", bundleAccountName);
                LogHelper.Verbose(TAG(activity), "User ID {0}", userId);
                LogHelper.Verbose(TAG(activity), "User display name {0}", userDisplayName);
                // Only the presence of each token is logged, never its value.
                LogHelper.Verbose(TAG(activity), "Auth Token {0}", string.IsNullOrEmpty(accessToken) ? "missing" : "present");
                LogHelper.Verbose(TAG(activity), "Refresh Token {0}", string.IsNullOrEmpty(refreshToken) ? "missing" : "present");
                LogHelper.Verbose(TAG(activity), "Expiry {0}", expiryDate.ToString());

                // Null or missing bundle values are copied as-is, so a bundle without tokens still
                // overwrites the stored ones.
                _tokenService.AccessToken = accessToken;
                _tokenService.RefreshToken = refreshToken;
                _tokenService.ExpiryDate = expiryDate;
                _applicationSettings.UserDisplayName = userDisplayName;
                _applicationSettings.UserID = userId;
                _applicationSettings.Username = bundleAccountName;
                // Credentials are reloaded only after the settings above are written, so
                // LoadCredentials sees the new user values.
                _credentialsService.LoadCredentials();

                // All flags false tells subscribers the sign-in succeeded.
                OnSignInCompleted(false, false, false);
            }
        }

        /// <summary>
        /// With no subscriber, the result is dropped silently.
        /// </summary>
        private void OnSignInCompleted(bool cancelled, bool badAuth, bool exception)
        {
            if (SignInCompleted != null)
            {
                SignInCompleted(this, new SignInCompletedEventArgs(cancelled, badAuth, exception));
            }
        }

        /// <summary>
        /// The same options bundle, carrying the token type's ClientId and ClientSecret under the
        /// AuthTokenType keys, is sent with both GetAuthToken and AddAccount.
        /// </summary>
        private Bundle GenerateOptionsBundle(AuthTokenType tokenType)
        {
            var bundle = new Bundle();
            bundle.PutString(AuthTokenType.CLIENT_ID_KEY, tokenType.ClientId);
            bundle.PutString(AuthTokenType.CLIENT_SECRET_KEY, tokenType.ClientSecret);
            return bundle;
        }

        private string TAG(Activity activity)
        {
            // Example: an activity of type A.B.MainActivity gives " MainActivity", so the tag
            // becomes AppConstants.TAG + " MINDAAccountManager MainActivity". A null activity
            // leaves just the first two parts.
            var tag = activity != null ? activity.GetType().ToString() : string.Empty;
            if (!string.IsNullOrWhiteSpace(tag))
            {
                tag = " " + tag.Substring(tag.LastIndexOf('.') + 1);
            }
            return string.Format("{0} {1}{2}", AppConstants.TAG, "MINDAAccountManager", tag);
        }
        #endregion [ Methods ]
    }
    /// <summary>
    /// Carries either the authenticator bundle with IsCancelled false, or a null bundle with
    /// IsCancelled true.
    /// </summary>
    internal class AccountManagerResult
    {
        #region [ Constructors ]
        public AccountManagerResult(Bundle result, bool isCancelled)
        {
            this.Result = result;
            this.IsCancelled = isCancelled;
        }
        #endregion [ Constructors ]

        #region [ Properties ]
        public bool IsCancelled { get; private set; }

        public Bundle Result { get; private set; } 
        #endregion [ Properties ]
    }

    internal static class AccountManagerExtensions
    {
        #region [ Methods ]
        internal static Task<AccountManagerResult> GetResultAsyncWithCancelledCatch(
            this IAccountManagerFuture self, long timeout, TimeUnit unit)
        {
            // GetResult blocks, so it runs on a thread-pool thread to keep the calling thread free
            // while the authenticator works.
            return Task.Run(() =>
            {
                try
                {
                    // The result is cast to Bundle and wrapped as a non-cancelled result.
                    return new AccountManagerResult((Bundle)self.GetResult(timeout, unit), false);
                }
                catch
                {
                    // Only an exception thrown while the future reports cancelled becomes a
                    // cancelled result. Any other exception faults the task and is treated as
                    // exception downstream.
                    if (!self.IsCancelled) throw;
                    return new AccountManagerResult(null, self.IsCancelled);
                }
            });
        } 
        #endregion [ Methods ]
    }
}
