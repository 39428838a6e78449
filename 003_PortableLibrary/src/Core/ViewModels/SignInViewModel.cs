/*
 * Backs the sign-in screen. It holds the typed username, the password and the chosen environment,
 * decides whether sign-in may be tried, and hands the credentials to the authorization service. It
 * also supplies the text for the three dialogs the screen can show. Signing out clears the
 * selected herd in the application settings as well.
 */
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDASuite.Core.ViewModels
{
    public class SignInViewModel
    {
        private IMindaAuthorizationService _mindaAuthorizationService;
        private MindaApplicationSettings _settings;

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "SignInViewModel");

        public SignInViewModel(IMindaAuthorizationService mindaAuthorizationService, MindaApplicationSettings settings)
        {
            _mindaAuthorizationService = mindaAuthorizationService;
            _settings = settings;
            // Production is the environment until something sets another.
            Environment = MindaEnvironment.Production;
        }

        public string Username { get; set; }
        public string Password { get; set; }

        public MindaEnvironment Environment { get; set; }

        public bool CanSignIn
        {
            // Both fields need at least one non-whitespace character; SignIn sends the values
            // untrimmed.
            get { return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password); }
        }

        public bool SignIn()
        {
            // Only the username is logged, not the password.
            LogHelper.Info(TAG, "Signing into account '{0}'", Username);
            return _mindaAuthorizationService.SignIn(Username, Password);
        }

        public void SignOut()
        {
            // The herd choice is cleared before the service signs out, so the next account does
            // not start on the previous user's herd.
            _settings.SelectedHerdBPNumber = null;
            _mindaAuthorizationService.SignOut();
        }

        /// <summary>
        /// Each dialog property builds a new DialogContent on every read.
        /// </summary>
        public DialogContent SignInFailedDialog
        {
            get
            {
                return new DialogContent
                    {
                        Title = "Sign In Failed",
                        Message = "MINDA could not sign you in with that username and password.",
                        PositiveButtonText = "Why?",
                        NegativeButtonText = "Cancel"
                    };
            }
        }

        public DialogContent MINDAWebErrorDialog
        {
            get
            {
                return new DialogContent
                    {
                        Title = "Error",
                        Message =
                            "The MINDA on the web service has encountered an error and is currently unable to sign you in.",
                        PositiveButtonText = "Retry",
                        NegativeButtonText = "Cancel"
                    };
            }
        }

        public DialogContent NoInternetConnectionErrorDialog
        {
            get
            {
                // This dialog sets only a negative button.
                return new DialogContent
                    {
                        Title = "Error",
                        Message = "MINDA cannot connect to the internet to sign you in.",
                        NegativeButtonText = "OK"
                    };
            }
        }
    }
}
