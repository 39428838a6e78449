/*
 * Exposes the user's options as pass-through properties over ApplicationSettings, so every set
 * writes straight to the settings object. It also handles sign-out and supplies the settings
 * screen's dialog texts. The birth ID prefix option is captured at construction, so
 * FireEventIfAutofillBirthIdPrefixChanged can tell the session when the current value differs from
 * it.
 */
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SettingsViewModel
    {
        private ApplicationSettings _settings;
        private IMindaMobileAPIService _mindaAPIService;

        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public SettingsViewModel(ApplicationSettings settings, IMindaMobileAPIService mindaAPIService)
        {
            _settings = settings;
            _mindaAPIService = mindaAPIService;

            // The snapshot is taken once and never refreshed. A second call to
            // FireEventIfAutofillBirthIdPrefixChanged compares against the same original value and
            // can fire again.
            PreviousAutofillBirthIdPrefix = AutofillBirthIdPrefix;
        }

        public string Title => "Settings";

        //---Options---

        public bool UseTemporaryTagColours
        {
            get { return _settings.UseTemporaryTagColours; }
            set { _settings.UseTemporaryTagColours = value; }
        }

        public bool RecordBullsForNaturalMatings
        {
            get { return _settings.RecordBullsForNaturalMatings; }
            set { _settings.RecordBullsForNaturalMatings = value; }
        }

        public bool RecordFoetalCount
        {
            get { return _settings.RecordFoetalCount; }
            set { _settings.RecordFoetalCount = value; }
        }

        public bool AutofillIDSequence
        {
            get { return _settings.AutofillIDSequence; }
            set { _settings.AutofillIDSequence = value; }
        }

        public bool RecordCalvingAssistance
        {
            get { return _settings.RecordCalvingAssistance; }
            set { _settings.RecordCalvingAssistance = value; }
        }

        public bool PreviousAutofillBirthIdPrefix { get; private set; }

        public bool AutofillBirthIdPrefix
        {
            get { return _settings.AutofillBirthIdPrefix; }
            set { _settings.AutofillBirthIdPrefix = value; }
        }

        public bool BackgroundSync
        {
            get { return _settings.BackgroundSync;  }
            set { _settings.BackgroundSync = value;  }
        }

        public void FireEventIfAutofillBirthIdPrefixChanged()
        {
            // Turning the option on and back off leaves the values equal, so no event fires.
            if (PreviousAutofillBirthIdPrefix != AutofillBirthIdPrefix)
            {
                _session.OnAutofillBirthIdPrefixSettingChanged(PreviousAutofillBirthIdPrefix, AutofillBirthIdPrefix);
            }
        }


        //---Log in/out---

        public void SignOut()
        {
            // Clears the in-memory herd and farm, then the stored selections, then the API
            // sign-in, and finally records a troubleshooting event.
            _session.CurrentHerd = null;
            _session.CurrentFarm = null;

            _settings.ClearSelected();
            _mindaAPIService.SignOut();

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.General, "Sign out");
        }

        public DialogContent SignOutDialog => new DialogContent
        {
            Title = "Sign out",
            Message = "Are you sure you wish to sign out?",
            PositiveButtonText = "Sign out",
            NegativeButtonText = "No",
        };


        /// <summary>
        /// Has only a negative button, so the dialog offers nothing beyond dismissal.
        /// </summary>
        public DialogContent DatabaseSnapshotErrorDialog => new DialogContent
        {
            Title = "Send a database snapshot",
            Message = "You will need to set up mail on this device to be able to send a database snapshot to DORVIREN support",
            NegativeButtonText = "Cancel"
        };

        /// <summary>
        /// Each dialog property builds a new DialogContent on every read, so changing one returned
        /// instance does not affect later reads.
        /// </summary>
        public DialogContent DatabaseSnapshotSendDialog => new DialogContent
        {
            Title = "Send a database snapshot",
            Message = "Would you like to send a snapshot of your MINDA App database to DORVIREN support?",
            PositiveButtonText = "Send snapshot",
            NegativeButtonText = "Cancel",
        };
    }
}
