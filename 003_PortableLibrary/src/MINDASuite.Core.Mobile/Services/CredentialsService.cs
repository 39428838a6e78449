/********************************************************************************
* CredentialsService.cs
* 
*
* This saves the credentials using the Android Account Manager 
********************************************************************************/
using System;
using Android.Accounts;
using Android.App;
using Android.OS;
using Android.Util;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    /// <summary>
    /// Stores credentials in the device account store under one fixed account type. SaveCredentials
    /// removes every existing account of that type before adding a new one.
    /// </summary>
    public class CredentialsService : ICredentialsService
    {
        #region [ Constructors ]

        public CredentialsService()
        {
            _accountManager = AccountManager.Get(Application.Context);
        }

        #endregion [ Constructors ]

        #region [ Properties ]

        public string Username { get; set; }
        public string Password { get; set; }
        public MindaEnvironment Environment { get; set; }

        #endregion [ Properties ]

        #region [ Variables ]

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "CredentialsService");
        private AccountManager _accountManager;
        #endregion [ Variables ]
        
        #region [ Methods ]

        public void SaveCredentials()
        {
            LogHelper.Info(TAG, "Saving Credentials");
            var account = GetAccount();
            // A new account is created when none exists or when the first one's name differs from
            // Username. For example, a stored account named A with Username B removes A and adds B
            // with the password. A matching name only updates the password.
            if (account == null || account.Name != Username)
            {
                RemoveExistingAccounts();
                // The empty bundle passes no extra user data with the new account.
                Bundle options = new Bundle();
                _accountManager.AddAccountExplicitly(
                    new Account(Username, "nz.co.minda"),
                    Password, options);
            }
            else
            {
                // When the same user signs in again, the account is kept and only gets the new
                // password.
                _accountManager.SetPassword(account, Password);
            }
        }

        public void LoadCredentials()
        {

        }

        public void DeleteCredentials()
        {

        }

        /// <summary>
        /// Only index zero is considered, which relies on SaveCredentials clearing other accounts
        /// of the type before adding one.
        /// </summary>
        private Account GetAccount()
        {
            global::Android.Util.Log.Info(TAG, "Getting Account");
            var accounts = _accountManager.GetAccountsByType("nz.co.minda");
            Log.Info(TAG, string.Format("Account {0}", accounts.Length > 0 ? accounts[0].Name : "null"));
            return accounts != null && accounts.Length > 0 ? accounts[0] : null;
        }

        private void RemoveExistingAccounts()
        {
            var accounts = _accountManager.GetAccountsByType("nz.co.minda");
            foreach (var a in accounts)
            {
                // With a null callback and handler, removal is requested without waiting for or
                // checking its result.
                _accountManager.RemoveAccount(a, null, null);
            }
        }

        #endregion [ Methods ]
    }
}
