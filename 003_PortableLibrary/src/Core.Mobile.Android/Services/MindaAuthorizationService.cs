/********************************************************************************
* MindaAuthorizationService.cs
* 
* This service communicates with the back end REST service to authenticate
* the person for access to the resources.
********************************************************************************/
using System;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    public class MindaAuthorizationService : IMindaAuthorizationService
    {
        #region [ Constructors ]

        public MindaAuthorizationService(ICredentialsService credentialsService, IAuthorizationTokenService tokenService, MindaApplicationSettings applicationSettings, OAuth2Client oAuth2Client)
        {
            _credentialsService = credentialsService;
            _tokenService = tokenService;
            _applicationSettings = applicationSettings;
            _oAuth2Client = oAuth2Client;
        }
        
        #endregion [ Constructors ]

        #region [ Variables ]

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "MindaAPIService");
        private ICredentialsService _credentialsService;
        private IAuthorizationTokenService _tokenService;
        private MindaApplicationSettings _applicationSettings;
        private OAuth2Client _oAuth2Client;
        
        #endregion [ Variables ]

        #region [ Methods ]

        /// <summary>
        /// The parameterless overload always reports failure without contacting the server.
        /// </summary>
        public bool SignIn()
        {
            return false;
        }

        public bool SignIn(string username, string password)
        {
            // A null result means the token request failed. Returning here leaves settings, tokens
            // and stored credentials untouched.
            var authState = _oAuth2Client.RequestAccessToken(username, password, AppConstants.AuthTokenEndPointUri);
            if(authState == null) return false;
            _applicationSettings.Username = username;
            _applicationSettings.UserDisplayName = authState.DisplayName;
            _applicationSettings.UserID = authState.UserID;
            _tokenService.AccessToken = authState.AccessToken;
            _tokenService.RefreshToken = authState.RefreshToken;
            // Expiry is computed locally from the lifetime in seconds; for example, 3600 gives one
            // hour from now.
            _tokenService.ExpiryDate = DateTime.Now.AddSeconds(authState.ExpiresIn);
            _credentialsService.Username = username;
            _credentialsService.Password = password;
            // Credentials are persisted only after the settings and tokens are set, so the account
            // store reflects only a sign-in that succeeded.
            _credentialsService.SaveCredentials();
            return true;
        }

        /// <summary>
        /// Clears the stored account, the tokens and the account settings, in that order. No server
        /// call is made.
        /// </summary>
        public void SignOut()
        {
            _credentialsService.DeleteCredentials();
            _tokenService.Delete();
            _applicationSettings.ClearAccountSettings();
        }

        public string GetAccessToken()
        {
            // A token at or past its expiry, or no token at all, triggers invalidation and a wait
            // for the token service to signal a new one.
            if (DateTime.Now >= _tokenService.ExpiryDate || _tokenService.AccessToken == null)
            {
                LogHelper.Info(TAG, "Token expired. Refreshing token");
				_tokenService.Invalidate();
				// Blocks the calling thread for up to 300000 ms, five minutes. The return value is
				// ignored, so the null check below decides the outcome.
				_tokenService.AccessTokenSet.WaitOne(300000);
            }
            if (_tokenService.AccessToken == null)
            {
                // Reached when no token has arrived, for example when no user is signed in.
                throw new Exception("You must be signed in to the MINDA web service");
            }
            LogHelper.Verbose(TAG, "Access Token retrieved");
            return _tokenService.AccessToken;
        }
        #endregion [ Methods ]

		#region [ Properties ]
		public bool IsAuthenticated
		{
			// Checks only that a token is present, not whether it has expired.
			get { return !string.IsNullOrEmpty (_tokenService.AccessToken); }
		}
		#endregion[ Properties ]

    }
}
