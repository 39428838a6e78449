/*
 * The sale-date step of the feeder-calf flow. On each resume it loads the view model and sets the
 * picker's range and date, then subscribes a change handler that copies the picked date into
 * ViewModel.NaitOnlyDate; OnPause removes the handler. Next saves only when the view model allows
 * it, then either returns to the summary when editing or moves on to the current location screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;

namespace DORVIREN.MINDAMobile.Android {
    [Activity(
        Label = "Date",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait
    )]
    public class NaitOnlyFeederCalfSaleDateActivity : WorkflowStepBaseActivity {
        public NaitOnlyFeederCalfSaleDateViewModel ViewModel { get; set; }
        protected override string ScreenTitle => "Sale date";
        /// <summary>
        /// Looked up again on every access, so it always reflects the current layout.
        /// </summary>
        private DatePicker _datePicker => FindViewById<DatePicker>(Resource.Id.event_datePicker);
        public string NextButtonLabel => IsEdit ? "Done" : "Next";
        public NaitOnlyFeederCalfSaleDateActivity() : base(Resource.Layout.activity_nait_feedercalf_saledate) { }
        protected override void Initialise() {
            base.Initialise();

            Title = ViewModel.Title;
            Next.Click += NextButton_Click;
            FindViewById<Button>(Resource.Id.next_btn).Text = NextButtonLabel;
        }

        protected override void OnResume() {
            base.OnResume();
            // Initialise runs before MaxDate, MinDate and NaitOnlyDate are read, so the picker
            // gets the loaded values.
            ViewModel.Initialise();
            // DatePicker limits are milliseconds since the Unix epoch. The local date is converted
            // to UTC and the epoch subtracted; for example, 1970-01-02 00:00 UTC gives 86,400,000.
            _datePicker.MaxDate = (long)ViewModel.MaxDate.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            _datePicker.MinDate = (long)ViewModel.MinDate.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            _datePicker.DateTime = ViewModel.NaitOnlyDate;
            // Below Android O, changes are caught from the picker's CalendarView; from O on,
            // DatePicker.DateChanged is used. OnPause must unsubscribe from the same event.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.O) {
                _datePicker.CalendarView.DateChange += CalendarView_DateChange;
            }
            else {
                _datePicker.DateChanged += Removal_DateChanged;
            }
        }
        protected override void OnPause() {
            // Subscription happens on every resume, so removing it here keeps the handler from
            // being attached twice.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.O) {
                _datePicker.CalendarView.DateChange -= CalendarView_DateChange;
            }
            else {
                _datePicker.DateChanged -= Removal_DateChanged;
            }
            base.OnPause();
        }

        void Removal_DateChanged(object sender, DatePicker.DateChangedEventArgs e) {
            // Both handlers read the picker's whole date rather than the event arguments.
            ViewModel.NaitOnlyDate = (DateTime)_datePicker.DateTime;
        }

        void CalendarView_DateChange(object sender, CalendarView.DateChangeEventArgs e) {
            ViewModel.NaitOnlyDate = (DateTime)_datePicker.DateTime;
        }


        void NextButton_Click(object sender, EventArgs eventArgs) {
            if (!InteractionEnabled) {
                return;
            }
            DisableInteraction();
            _datePicker.ClearFocus();
            // When CanNext is false nothing is saved and interaction is re-enabled, so the user
            // can pick again.
            if (ViewModel.CanNext) {
                ViewModel.UpdateEvent();
                GoToNextScreen();
            }
            else {
                EnableInteraction();
            }
        }

        private void GoToNextScreen() {

            // In edit mode the screen finishes back to the summary, whose OnResume shows the new
            // date.
            if (IsEdit) {
                Finish();               
            }
            else {
                var nextScreen = new Intent(this, typeof(NaitOnlyFeederCalfCurrentLocationActivity));
                StartActivity(nextScreen);
            }
        }
        /// <summary>
        /// Back only closes this screen; the picked date is saved only through Next.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e) {
            if (!InteractionEnabled) {
                return;
            }
            DisableInteraction();
            Finish();
        }
    }
}
