/*
 * Date step of a NAIT-only removal. A DatePicker, bounded by the view model's MinDate and MaxDate,
 * writes every change into NaitOnlyDate. Date listeners are attached in OnResume and removed in
 * OnPause, using the CalendarView event below API 26 and DateChanged from 26 on. Next saves
 * through UpdateEvent, then opens the removal-type step or, in edit mode, finishes. Back removes
 * the saved event, asking first only for a new event that offers a discard button.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize)]
    public class NaitOnlyRemovalDateActivity : WorkflowStepBaseActivity
    {
        public NaitOnlyRemovalDateViewModel ViewModel { get; set; }
        public DiscardEventViewModel DiscardViewModel { get; set; }
        /// <summary>
        /// The delete confirmation applies only to a new event whose view model wants the discard
        /// button shown.
        /// </summary>
        protected bool ShowDiscardDialog
        {
            get
            {
                return !IsEdit && ViewModel.ShouldShowDiscardButton;
            }
        }
        protected override string ScreenTitle => "Date";
        public string NextButtonLabel
        {
            get { return IsEdit ? "Done" : "Next"; }
        }
        private DatePicker _datePicker => FindViewById<DatePicker>(Resource.Id.removal_date_picker);
        public NaitOnlyRemovalDateActivity() : base(Resource.Layout.activity_nait_only_date)
        {
        }
        /// <summary>
        /// The discard flags are set before base.Initialise. FirstLoad runs only for a new event,
        /// because in edit mode the view model already holds the event's values.
        /// </summary>
        protected override void Initialise()
        {
            if (ViewModel.ShouldShowReturnHomeDiscard)
                ForceShowDiscard = true;
            else
                ForceHideDiscard = true;

            base.Initialise();
            Title = ViewModel.Title;
            if (!IsEdit)
                ViewModel.FirstLoad();// first entry, otherwise was set in Edit();
            Next.Click += NextButton_Click;
            
           
            FindViewById<Button>(Resource.Id.anr_next_button).Text = NextButtonLabel;
        }

        protected override void OnResume()
        {
            base.OnResume();

            ViewModel.Initialise();
            // DatePicker bounds are milliseconds since the Unix epoch. The code converts to UTC,
            // subtracts the ticks at 1970-01-01 and divides by 10,000 ticks per millisecond. For
            // example, 1970-01-02 00:00 UTC is 864,000,000,000 ticks past the epoch, which gives
            // 86,400,000 ms.
            _datePicker.MaxDate = (ViewModel.MaxDate.ToUniversalTime().Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
            _datePicker.MinDate = (ViewModel.MinDate.ToUniversalTime().Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
            _datePicker.DateTime = ViewModel.NaitOnlyDate;
            // The listener is chosen by API level, and OnPause makes the same check so that it
            // removes the handler that was added.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                _datePicker.CalendarView.DateChange += CalendarView_DateChange;
            }
            else
            {
                _datePicker.DateChanged += Removal_DateChanged;
                
            }
            // Unlike Initialise, this also resets ForceHideDiscard to false when the discard
            // option should show.
            if (ViewModel.ShouldShowReturnHomeDiscard)
            {
                ForceShowDiscard = true;
                ForceHideDiscard = false;
            }
            else
            {
                ForceHideDiscard = true;
            }

            // "Delete" matches the confirmation dialog that BackButton_Click shows in the same
            // case.
            FindViewById<Button>(Resource.Id.backButton).Text = ShowDiscardDialog ? "Delete" : "Back";

            
        }

        /// <summary>
        /// Detaching here keeps each OnResume from stacking another copy of the handler.
        /// </summary>
        protected override void OnPause()
        {
            if ((int)Build.VERSION.SdkInt < 26)
            {
                _datePicker.CalendarView.DateChange -= CalendarView_DateChange;
            }
            else
            {
                _datePicker.DateChanged -= Removal_DateChanged;
                
            }
            base.OnPause();
        }
        /// <summary>
        /// Both handlers read the picker's full DateTime rather than the event arguments.
        /// </summary>
        private void Removal_DateChanged(object sender, DatePicker.DateChangedEventArgs e)
        {
            ViewModel.NaitOnlyDate = _datePicker.DateTime;
        }
        private void CalendarView_DateChange(object sender, CalendarView.DateChangeEventArgs e)
        {
            ViewModel.NaitOnlyDate = _datePicker.DateTime;
        }
        /// <summary>
        /// If the view model rejects the date, interaction is re-enabled so the user can pick
        /// again.
        /// </summary>
        private void NextButton_Click(object sender, EventArgs eventArgs)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            FindViewById<DatePicker>(Resource.Id.removal_date_picker).ClearFocus();

            if (ViewModel.CanNext)
            {
                ViewModel.UpdateEvent();

                GoToNextScreen();
            }
            else
            {
                EnableInteraction();
            }
        }

        private void GoToNextScreen()
        {
            if (IsEdit)
                Finish();
            else
            {
                var intent = new Intent(this, typeof(NaitOnlyRemovalTypeActivity));
                StartActivity(intent);
            }
        }
        /// <summary>
        /// When the confirmation applies, confirming logs the choice, removes the saved event and
        /// finishes, while the other callback only re-enables interaction. Otherwise the saved
        /// event is removed without a prompt before finishing.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            if (ShowDiscardDialog)
            {
                 SafeRunOnUiThread(() =>
                    {
                        DialogContentHelper.Build(DiscardViewModel.NaitOnlyDeleteConfirmationDialog, this,
                            (s, args) =>
                            {
                                DiscardViewModel.LogUserConfirmedNaitOnlyDeleteFromDialog();
                                ViewModel.RemoveSavedNaitOnlyEvent();
                                Finish();
                            },
                            null,
                            EnableInteraction,
                            null).Show();
                });
             }
            else
            {
                ViewModel.RemoveSavedNaitOnlyEvent();
                Finish();
            }
        }
    }
}
