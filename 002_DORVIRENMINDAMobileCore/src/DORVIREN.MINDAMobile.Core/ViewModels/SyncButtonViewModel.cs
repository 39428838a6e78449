/*
 * Lets the sync control read the session's current herd and clear the herd selection. It also
 * holds a catalogue of dialog texts for sync and download outcomes: lost connection, herds or
 * farms that are unavailable or empty, failed downloads of animals, paddocks, groups, checklists,
 * temp tags and notes, and a prompt to sync before using a new feature. Each dialog property
 * builds a new DialogContent on every read.
 */
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SyncButtonViewModel
    {
        private ApplicationSettings _settings;

        /// <summary>
        /// Resolved from the IoC container on each access, so CurrentHerd always reflects the
        /// session at that moment.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public Herd CurrentHerd => _session.CurrentHerd;

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HomeViewModel)}";

        public SyncButtonViewModel(ApplicationSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Clears both the stored selection and the in-memory herd so neither can restore it; the
        /// farm selection is left untouched.
        /// </summary>
        public void ClearHerd()
        {
            _settings.SelectedHerdBPNumber = null;
            _session.CurrentHerd = null;
        }

        //---Supporting info---

        public DialogContent NoInternetConnectionDialog => new DialogContent
        {
            Title = "Error",
            Message = "MINDA can't connect to the internet to download the current herd and farm.",
            PositiveButtonText = "Retry",
            NegativeButtonText = "Cancel"
        };

        /// <summary>
        /// ptpt is used as given: "X" yields the title "Herd unavailable (X)", and null yields the
        /// plain "Herd unavailable".
        /// </summary>
        public DialogContent GetNoAnimalsDialog(string ptpt) => new DialogContent
        {
            Title = ptpt != null ? $"Herd unavailable ({ptpt})" : "Herd unavailable",
            Message = "This herd has no animals.",
            PositiveButtonText = "OK"
        };

        public DialogContent HerdUnavailableDialog => new DialogContent
        {
            Title = "Herd unavailable",
            Message = "This herd is not currently available.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// Offers Retry, while the download-failure dialogs below offer only OK.
        /// </summary>
        public DialogContent MINDAWebErrorLoadingHerdsDialog => new DialogContent
        {
            Title = "Error",
            Message = "MINDA has encountered an error and is currently unable to load your herds and farms.",
            PositiveButtonText = "Retry",
            NegativeButtonText = "Cancel"
        };

        public DialogContent NotSignedInDialog => new DialogContent
        {
            Title = "Not signed in",
            Message = "You must be signed in to access the MINDA app.",
            PositiveButtonText = "OK",
        };

        public DialogContent DownloadingHerdsAndFarmsFailedDialog => new DialogContent
        {
            Title = "Error",
            Message = "There was an error getting your herds and farms.",
            PositiveButtonText = "OK"
        };

        public DialogContent DownloadingAnimalsFailedDialog => new DialogContent
        {
            Title = "Error",
            Message = "There was an error downloading the animals for this herd.",
            PositiveButtonText = "OK",
        };

        /// <summary>
        /// Like the groups and checklists dialogs, this failure is worded as non-blocking and tells
        /// the user they can carry on with older data. The animal and paddock failures give no such
        /// assurance.
        /// </summary>
        public DialogContent TempTagsSyncFailedDialog => new DialogContent
        {
            Title = "Failed to download temporary tags",
            Message = "We are currently unable to load the temp tag calvings for this herd. You can continue to use the temp tags functionality with out-of-date data.",
            PositiveButtonText = "OK",
        };

        public DialogContent DownloadingPaddocksFailedDialog => new DialogContent
        {
            Title = "Error",
            Message = "There was an error downloading the paddocks for this farm.",
            PositiveButtonText = "OK",
        };

        public DialogContent GroupsSyncFailedDialog => new DialogContent
        {
            Title = "Failed to download groups",
            Message = "We are currently unable to load the groups for this herd. You can continue to use the groups functionality with out-of-date data.",
            PositiveButtonText = "OK",
        };

        public DialogContent ChecklistsSyncFailedDialog => new DialogContent
        {
            Title = "Failed to download checklists",
            Message = "We are currently unable to load the checklists for this herd. You can continue to use the checklists functionality with out-of-date data.",
            PositiveButtonText = "OK",
        };


        /// <summary>
        /// Shown for a farm with no paddocks; unlike FarmUnavailableDialog, it points the user to
        /// where paddocks are set up.
        /// </summary>
        public DialogContent NoPaddocksDialog => new DialogContent
        {
            Title = "Farm unavailable",
            Message = "This farm has no paddocks. Please check you have set up paddocks in MINDA Land & Feed.",
            PositiveButtonText = "OK",
        };

        /// <summary>
        /// Covers downloaded note data that could not be loaded, as opposed to a failed download.
        /// </summary>
        public DialogContent AnimalNotesDataLoadFailedDialog => new DialogContent
        {
            Title = "Failed to load animal notes",
            Message = "Downloaded animals notes seems to contain corrupt data. Please try again and if the problem persists contact support services.",
            PositiveButtonText = "OK"
        };

        public DialogContent AnimalNoteCategoryDataLoadFailedDialog => new DialogContent
        {
            Title = "Failed to load animal note categories",
            Message = "Downloaded animals note categories seems to contain corrupt data. Please try again and if the problem persists contact support services.",
            PositiveButtonText = "OK"
        };
        
        public DialogContent FarmUnavailableDialog => new DialogContent
        {
            Title = "Farm unavailable",
            Message = "This farm is not currently available.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// Positive button starts a sync and negative cancels, so callers map the sync action to
        /// the positive response.
        /// </summary>
        public DialogContent RequiredToSyncFeatureDialog => new DialogContent
        {
            Title = "Sync required",
            Message = "You must sync your herd data to use this new feature.",
            PositiveButtonText = "Sync now",
            NegativeButtonText = "Cancel",
        };
    }
}
