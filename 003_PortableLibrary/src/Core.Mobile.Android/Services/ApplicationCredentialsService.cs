/*
 * Supplies the signed-in username from the device account store and never handles passwords. The
 * constructor fetches the account manager, keeps the settings service, then calls LoadCredentials,
 * which copies the name of the first account of the fixed account type into Username.
 * SaveCredentials and DeleteCredentials only write a verbose log line and change nothing. Password
 * is set only by callers.
 */
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Util;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    public class ApplicationCredentialsService : ICredentialsService
    {
        #region [ Constructors ]

        public ApplicationCredentialsService(ISettingsService settingsService)
        {
            _accountManager = AccountManager.Get(Application.Context);
            _settingsService = settingsService;
            // Runs during construction, so Username is already filled when the service is handed
            // out, or stays null when no account of the type exists.
            LoadCredentials();
        }

        #endregion [ Constructors ]

        #region [ Properties ]

        public string Username { get; set; }
        public string Password { get; set; }

        #endregion [ Properties ]

        #region [ Variables ]

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "ApplicationCredentialsService");
        private readonly string ENVIRONMENT = "Envrionment";
        private AccountManager _accountManager;
        private ISettingsService _settingsService;

        #endregion [ Variables ]
        #region [ Methods ]

        public void SaveCredentials()
        {
            LogHelper.Verbose(TAG, "Application cannot save credentials. This is a job for the Account Manager.");
        }
        public void LoadCredentials()
        {
            LogHelper.Verbose(TAG, "Application cannot load credentials. This is a job for the Account Manager.");
            LogHelper.Verbose(TAG, "We can however pull the username for the account if it exists");
            var account = GetAccount();
            if (account != null)
                Username = account.Name;
            LogHelper.Verbose(TAG, "Username is {0}", Username);
        }
        public void DeleteCredentials()
        {
            LogHelper.Verbose(TAG, "Do this in the account manager helper as we need to catch the return call");
        }
        /// <summary>
        /// Returns the first account of the fixed type, or null when there is none. When there are
        /// several accounts, only index zero is used, and its name, or "null", is logged.
        /// </summary>
        private Account GetAccount()
        {
            global::Android.Util.Log.Info(TAG, "Getting Account");
            var accounts = _accountManager.GetAccountsByType("nz.co.minda");
            Log.Info(TAG, string.Format("Account {0}", accounts.Length > 0 ? accounts[0].Name : "null"));
            return accounts != null && accounts.Length > 0 ? accounts[0] : null;
        }

        #endregion [ Methods ]	
    }
}
