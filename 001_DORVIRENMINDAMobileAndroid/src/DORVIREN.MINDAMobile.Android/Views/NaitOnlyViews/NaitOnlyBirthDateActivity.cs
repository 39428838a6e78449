/*
 * Drives the birth-date step of the NAIT-only workflow: a date picker bounded by the view model's
 * min and max dates writes each change into ViewModel.NaitOnlyDate and refreshes the labels, while
 * the Today and Unknown buttons set the date directly. Next, Today and Unknown all lead to
 * GoToNextScreen, which finishes back to the caller in edit mode and otherwise opens the
 * production-type step. Date listeners are attached in OnResume and detached in OnPause, so they
 * exist only while the screen is in front. When a feeder-summary edit gives a date that cannot be
 * accepted, a dialog offers to move the sale date instead.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Birth date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NaitOnlyBirthDateActivity : WorkflowStepBaseActivity
    {
        public NaitOnlyBirthDateViewModel ViewModel { get; set; }
        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// True only for a new (non-edit) event when the view model asks for a discard button; it
        /// decides both the left button's label and whether Back asks for confirmation.
        /// </summary>
        protected bool ShowDiscardDialog { get { return !IsEdit && ViewModel.ShouldShowDiscardButton; } }

        protected override string ScreenTitle
        {
            get
            {
                return "Birth date";
            }
        }

        /// <summary>
        /// Looked up again on each access rather than cached.
        /// </summary>
        private DatePicker _datePicker => FindViewById<DatePicker>(Resource.Id.birthdate_datepicker);

        public NaitOnlyBirthDateActivity() : base(Resource.Layout.NaitOnlyBirthDateScreen)
        {
        }

        /// <summary>
        /// In edit mode the step returns to the screen that opened it, so the button reads Done.
        /// </summary>
        public string NextButtonLabel => IsEdit ? "Done" : "Next";


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The caller passes this flag under the property's own name; when the extra is absent
            // it is false.
            ViewModel.IsEditFromFeederSummary = Intent.GetBooleanExtra(nameof(ViewModel.IsEditFromFeederSummary), false);
        }

        protected override void Initialise()
        {
            // The discard flags are set before base.Initialise() runs, so they are already in
            // place when it does.
            if (ViewModel.ShouldShowReturnHomeDiscard)
            {
                ForceShowDiscard = true;
            }
            else
            {
                ForceHideDiscard = true;
            }
            base.Initialise();

            Title = ViewModel.Title;

            // Only a fresh event gets FirstLoad; edits of an existing or holding-pen event keep
            // the stored date.
            if (!IsEdit && !IsEditingHoldingPenEvent)
            {
                ViewModel.FirstLoad();
            }

            Next.Click += NextButton_Click;

            FindViewById<Button>(Resource.Id.btnNext).Text = NextButtonLabel;
            FindViewById<TextView>(Resource.Id.headerwarning).Text = ViewModel.BirthDateWarningMessage;

            InitialiseList();
        }

        private void InitialiseList()
        {
            FindViewById<Button>(Resource.Id.set_to_today).Click += TodayButton_Click;
            FindViewById<Button>(Resource.Id.set_to_unknown).Click += UnknownButton_Click;
        }


        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Initialise();

            // DatePicker bounds are milliseconds since the Unix epoch, while .NET ticks are 100 ns
            // units, so the tick difference from 1970-01-01 is divided by 10,000; for example a
            // max date one day after the epoch gives 864,000,000,000 ticks and 86,400,000 ms.
            _datePicker.MaxDate = (ViewModel.MaxDate.ToUniversalTime().Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            _datePicker.MinDate = (ViewModel.MinDate.ToUniversalTime().Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;

            // With no stored date the picker keeps the date it already shows.
            if (ViewModel.NaitOnlyDate.HasValue)
            {
                _datePicker.DateTime = ViewModel.NaitOnlyDate.Value;
            }

            // Below API level 26 changes come from the embedded CalendarView's DateChange, from 26
            // on from the picker's DateChanged; OnPause removes the same handler, so repeated
            // resumes do not stack subscriptions.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                _datePicker.CalendarView.DateChange += CalendarView_DateChange;
            }
            else
            {
                _datePicker.DateChanged += Birth_DateChanged;
            }

            UpdateDateText();

            // Repeated on every resume, and here ForceHideDiscard is also reset when the discard
            // option should show, so a value set on an earlier pass does not linger.
            if (ViewModel.ShouldShowReturnHomeDiscard)
            {
                ForceShowDiscard = true;
                ForceHideDiscard = false;
            }
            else
            {
                ForceHideDiscard = true;
            }

            FindViewById<Button>(Resource.Id.txtLeftButton).Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        protected override void OnPause()
        {
            if ((int)Build.VERSION.SdkInt < 26)
            {
                _datePicker.CalendarView.DateChange -= CalendarView_DateChange;
            }
            else
            {
                _datePicker.DateChanged -= Birth_DateChanged;
            }
            base.OnPause();
        }

        private void Birth_DateChanged(object sender, DatePicker.DateChangedEventArgs e)
        {
            UpdateViewModelBirthDate();
        }

        private void CalendarView_DateChange(object sender, CalendarView.DateChangeEventArgs e)
        {
            UpdateViewModelBirthDate();
        }

        /// <summary>
        /// Both date events route here, so the view model holds the picker's current date and the
        /// labels follow it.
        /// </summary>
        private void UpdateViewModelBirthDate()
        {
            DateTime selectedDate = _datePicker.DateTime;
            ViewModel.NaitOnlyDate = selectedDate;
            UpdateDateText();
        }

        private void NextButton_Click(object sender, EventArgs eventArgs)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            _datePicker.ClearFocus();
            // When the date is rejected, a feeder-summary edit gets the sale-date dialog and any
            // other case re-enables the buttons so the user can pick again.
            if (ViewModel.CanNext)
            {
                ViewModel.UpdateEvent();
                GoToNextScreen();
            }
            else if (ViewModel.IsEditFromFeederSummary)
            {
                ShowSaleDateChangeDialog();
            }
            else
                EnableInteraction();
        }

        private void TodayButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // Sets the date to today, then applies the same acceptance check as Next.
            ViewModel.NaitOnlyDateIsToday();
            if (ViewModel.CanNext)
            {
                ViewModel.UpdateEvent();
                GoToNextScreen();
            }
            else if (ViewModel.IsEditFromFeederSummary)
            {
                ShowSaleDateChangeDialog();
            }
        }

        private void UnknownButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // An unknown date goes through no check and always advances.
            ViewModel.NaitOnlyDateIsUnknown();
            GoToNextScreen();
        }

        private void GoToNextScreen()
        {
            // In edit mode finishing returns to the screen that opened this one instead of
            // advancing the workflow.
            if (IsEdit)
            {
                Finish();
                return;
            }

            Intent intent = new Intent(this, typeof(NaitOnlyProductionTypeActivity));
            StartActivity(intent);
        }

        private void UpdateDateText()
        {
            // Marshalled to the UI thread because it writes TextViews.
            SafeRunOnUiThread(() =>
            {
                FindViewById<TextView>(Resource.Id.birthDateLabel).Text = ViewModel.CurrentSelectedLabelText;
                FindViewById<TextView>(Resource.Id.dateofbirth).Text = ViewModel.CurrentSelectedDateText;
            });
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // A new event asks for confirmation before its saved data is removed;
            // EnableInteraction is passed as the last callback to the dialog builder.
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    DialogContentHelper.Build(DiscardViewModel.NaitOnlyDeleteConfirmationDialog, this, (s, args) =>
                    {
                        DiscardViewModel.LogUserConfirmedNaitOnlyDeleteFromDialog();
                        ViewModel.RemoveSavedNaitOnlyEvent();
                        Finish();
                    }, null, EnableInteraction).Show();
                });
            }
            else
            {
                // Without the dialog the saved event is removed at once, except when a holding-pen
                // event is being edited.
                if (!IsEditingHoldingPenEvent)
                {
                    ViewModel.RemoveSavedNaitOnlyEvent();
                }

                Finish();
            }
        }

        private void ShowSaleDateChangeDialog()
        {
            SafeRunOnUiThread(() =>
            {
                // Confirming moves the sale date to the current value, then continues as if Next
                // had succeeded.
                DialogContentHelper.Build(ViewModel.BirthDateAfterSaleDateDialog, this, (s, args) =>
                {
                    ViewModel.NaitOnlySaleDateIsEditedToCurrent();
                    GoToNextScreen();
                }, null, EnableInteraction).Show();
            });
        }
    }
}
