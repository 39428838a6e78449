/*
 * Date step for an event: a date picker bounded by the view model's minimum and maximum dates, set
 * to the view model's date each time the screen resumes. Next reads the picker, validates the
 * date, and either calls UpdateEvent and moves on or shows an invalid-date dialog. GoToNextScreen
 * and GoToPreviousScreen are virtual, and here both simply close the activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Date", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class PickDateActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// Android creates activities through the parameterless constructor; the second constructor
        /// lets a caller supply a different layout.
        /// </summary>
        public PickDateActivity() : this(Resource.Layout.PickDate) { }

        public PickDateActivity(int layoutId = Resource.Layout.PickDate) : base(layoutId)
        {
        }

        public EnterEventDateViewModel ViewModel { get; set; }

        /// <summary>
        /// The animal header is shown only when editing.
        /// </summary>
        protected override bool ShowAnimalHeader => IsEdit;

        protected override void Initialise()
        {
            var datePickerNextButton = FindViewById<Button>(Resource.Id.date_picker_next);
            datePickerNextButton.Click += NextButton_Click;
            datePickerNextButton.Text = NextButtonLabel;
        }

        public string NextButtonLabel => IsEdit ? "Done" : "Next";

        protected override void OnResume()
        {
            base.OnResume();

            // The bounds and the shown date are recalculated after ViewModel.Initialise on every
            // resume, not once at startup.
            ViewModel.Initialise();

            // DatePicker bounds are milliseconds since 1970-01-01 UTC, computed from the tick
            // difference divided by 10,000 ticks per millisecond. For example, 1970-01-02 00:00
            // UTC is 864,000,000,000 ticks after the epoch, which gives 86,400,000 ms.
            var maxDate = ViewModel.MaxDate.ToUniversalTime();
            FindViewById<DatePicker>(Resource.Id.eventDatePicker).MaxDate = (maxDate.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;

            var minDate = ViewModel.MinDate.ToUniversalTime();
            FindViewById<DatePicker>(Resource.Id.eventDatePicker).MinDate = (minDate.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;

            FindViewById<DatePicker>(Resource.Id.eventDatePicker).DateTime = ViewModel.Date;
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            GoToPreviousScreen();
        }

        protected virtual void NextButton_Click(object sender, EventArgs e)
        {
            // Focus is cleared before the value is read, so an edit still in progress in the
            // picker's fields is ended first.
            FindViewById<DatePicker>(Resource.Id.eventDatePicker).ClearFocus();
            var date = FindViewById<DatePicker>(Resource.Id.eventDatePicker).DateTime;
            ViewModel.Date = date;
            // ViewModel.Date is set whether or not the date is valid, but UpdateEvent runs only
            // for a valid one.
            if (ViewModel.ValidateDate(ViewModel.Date))
            {
                ViewModel.UpdateEvent();
                GoToNextScreen();
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    InvalidDateDialog.Show();
                });
            }
        }

        protected virtual void GoToPreviousScreen()
        {
            Finish();
        }

        protected virtual void GoToNextScreen()
        {
            Finish();
        }

        /// <summary>
        /// Each access builds a new dialog; closing it calls EnableInteraction.
        /// </summary>
        public AlertDialog InvalidDateDialog => DialogContentHelper.Build(ViewModel.InvalidDate, this, null, null, EnableInteraction);
    }
}
