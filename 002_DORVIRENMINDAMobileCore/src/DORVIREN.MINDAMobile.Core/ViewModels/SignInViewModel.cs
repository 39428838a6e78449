/*
 * Drives sign-in. SignIn authenticates through the API service and downloads farms and herds. It
 * then starts background downloads of notifications and animal notes and picks an initial herd,
 * farm and section in ApplicationSettings. The outcome comes back as a SignInResult, with any
 * exception turned into Error. If no herd or farm ends up selected, the user is signed back out.
 * Environment starts as production, and the dialog properties give the text for each failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SignInViewModel
    {
        /// <summary>
        /// Prefix for this class's log messages.
        /// </summary>
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(SignInViewModel)}";

        private ApplicationSettings _settings;
        private IMindaMobileAPIService _mindaAPIService;

        private DownloadService _refreshService;
        private NotificationDownloadService _notificationService;

        private AnimalNotesDownloadService _notesDownloadService;

        private DataContext _databaseContext;


        public SignInViewModel(IMindaMobileAPIService mindaAPIService, ApplicationSettings settings, DownloadService refreshService, NotificationDownloadService notificationService, AnimalNotesDownloadService notesDownloadService, DataContext databaseContext)
        {
            _mindaAPIService = mindaAPIService;
            _settings = settings;
            _refreshService = refreshService;
            _notificationService = notificationService;
            _notesDownloadService = notesDownloadService;
            _databaseContext = databaseContext;

            Environment = MindaEnvironment.Production;
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public MindaEnvironment Environment { get; set; }

        /// <summary>
        /// A whitespace-only username or password keeps sign-in disabled.
        /// </summary>
        public bool CanSignIn => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);


        //---MVP Methods---

        public async Task<SignInResult> SignIn()
        {
            try
            {
                LogHelper.Info(TAG, "Signing into account '{0}'", Username);

                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, "Sign in");

                // False means the credentials were rejected. Exceptions thrown here fall to the
                // catch below and become Error.
                var success = await _mindaAPIService.SignInAsync(Username, Password);

                if (!success)
                {
                    return SignInResult.InvalidCredentials;
                }

                // Must complete before the local queries below, which read the herds and farms
                // just downloaded.
                await _refreshService.DownloadFarmsAndHerdsAsync();

                _notificationService.DoBackgroundSync(true); // New farms and herds may contain notifications

                var allHerds = _databaseContext.Herds.GetAllAccessible();
                var allFarms = _databaseContext.Farms.GetAllAccessible();

                // The first herd in the order returned by the data context becomes the selection,
                // and the app starts in Lookup. With no herds it starts in Pasture.
                if (allHerds.Any())
                {
                    _settings.SelectedHerdBPNumber = allHerds.First().AnimalGroupBPNumber;
                    _settings.CurrentSection = MindaSection.Lookup;
                }
                else
                {
                    _settings.CurrentSection = MindaSection.Pasture;
                }

                // With no farms, SelectedFarmID is left at whatever value it already held.
                if (allFarms.Any())
                {
                    _settings.SelectedFarmID = allFarms.First().ID;
                }

                // Tests the stored selections rather than the downloaded lists. With neither set,
                // the API session is ended and the notes sync below never starts.
                if (!_settings.SelectedFarmID.HasValue && _settings.SelectedHerdBPNumber == null)
                {
                    _mindaAPIService.SignOut();
                    return SignInResult.NoHerdsOrFarms;
                }

                // force is passed as true, as with the notification sync above.
                _notesDownloadService.DoBackgroundSync(force: true); // New farms and herds may contain notifications regarding animal notes
                
                return SignInResult.Success;
            }
            catch (Exception e)
            {
                // Every exception, from sign-in or from the downloads, is logged and reported as
                // Error, so callers never see it thrown.
                LogHelper.Error("SignInViewModel.SignIn", e);
                return SignInResult.Error;
            }
        }

        public DialogContent SignInFailedDialog => new DialogContent
        {
            Title = "Sign in failed",
            Message = "MINDA could not sign you in with that username and password.",
            PositiveButtonText = "Why?",
            NegativeButtonText = "Cancel"
        };

        public DialogContent MINDAWebErrorDialog => new DialogContent
        {
            Title = "Error",
            Message = "The MINDA service has encountered an error and is currently unable to sign you in.",
            PositiveButtonText = "Retry",
            NegativeButtonText = "Cancel"
        };

        public DialogContent NoInternetConnectionErrorDialog => new DialogContent
        {
            Title = "Error",
            Message = "MINDA cannot connect to the internet to sign you in.",
            NegativeButtonText = "OK"
        };

        public DialogContent NoHerdsOrFarmsAvailableDialog => new DialogContent
        {
            Title = "No herds or farms available",
            Message = "There are currently no herds or farms available for MINDA.",
            PositiveButtonText = "Why?",
            NegativeButtonText = "Cancel"
        };
    }
}
