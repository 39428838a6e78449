/*
 * Records the date and time a dose was given, taken from a date picker and a 24-hour time picker,
 * and hands it to the view model when Finish is pressed. Initialise reads the dose ID from the
 * launching intent and wires the button. The click handler blocks input, builds the DateTime,
 * validates it, and then either calls GiveDose or shows an invalid-date dialog. When the view
 * model then reports it is awaiting completion, a confirmation dialog chooses between completing
 * the health plan and simply closing the screen.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DialogContentHelper = DORVIREN.MINDASuite.Core.Android.DialogContentHelper;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Administered",
              WindowSoftInputMode = SoftInput.AdjustResize,
              ConfigurationChanges = ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]           
    public class EnterDoseDateActivity : WorkflowStepBaseActivity
    {
        public EnterDoseDateViewModel ViewModel { get; set; }
        protected override string ScreenTitle { get { return ViewModel.Title; } }
        
        public EnterDoseDateActivity()
            : base(Resource.Layout.EnterDoseDateScreen)
        {
        }

        protected override void Initialise()
        {
            // Guid.Parse throws if the "DoseID" extra is missing or not a valid GUID string, so
            // the launching intent must supply it.
            var doseId = Guid.Parse(Intent.GetStringExtra("DoseID"));
            ViewModel.Initialise(doseId);
            Next.Text = "Finish";
            // The shared Next button is relabelled and reused as the finishing action for this
            // step.
            Next.Click += NextButton_Click;
            var input = FindViewById<TimePicker>(Resource.Id.givenTimeofDay);
            input.SetIs24HourView(Java.Lang.Boolean.True);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // Input stays blocked from here on. It is released only through the EnableInteraction
            // callback given to each dialog, while the direct Finish paths leave it off because
            // the screen closes.
            DisableInteraction();
            var selectedDate = SelectedDoseDate();
            // The date is stored before validation, so the view model holds the chosen value even
            // when it is rejected.
            ViewModel.Date = selectedDate;
            if (ViewModel.ValidateDate(selectedDate))
            {
                ViewModel.GiveDose();
                if (ViewModel.AwaitingCompletetion)
                {
                    // The first handler completes the health plan and clears back towards home.
                    // The second only closes this screen.
                    DialogContentHelper.Build(ViewModel.CompleteConfirmationDialog, this, (a, b) =>
                    {
                        ViewModel.CompleteHealthPlan();
                        ClearToHome(1);
                    },
                    (a, b) =>
                    {
                        Finish();
                    }, EnableInteraction).Show();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                // InvalidDateDialog builds a new dialog on every access.
                SafeRunOnUiThread(() => InvalidDateDialog.Show());
            }
        }

        public DateTime SelectedDoseDate()
        {
            var date = FindViewById<DatePicker>(Resource.Id.givenDate);
            var time = FindViewById<TimePicker>(Resource.Id.givenTimeofDay);
            // Only the day is taken from the date picker, at midnight. For example, picking 14:05
            // adds 14 hours and 5 minutes to give 14:05 on that day.
            var dateAndTime = date.DateTime.Date;
            // CurrentHour runs from 0 to 23 because Initialise switched the picker to 24-hour
            // view.
            var hour = (int) time.CurrentHour;
            var minute = (int) time.CurrentMinute;
            dateAndTime = dateAndTime.AddHours(hour);
            dateAndTime = dateAndTime.AddMinutes(minute);
            return dateAndTime;
        }

        public AlertDialog InvalidDateDialog
        {
            get
            {
                // No button handlers are given, so closing the dialog only runs EnableInteraction,
                // which lets the user correct the date.
                return DORVIREN.MINDASuite.Core.Android.DialogContentHelper.Build(ViewModel.InvalidDate, this, null, null, EnableInteraction);
            }
        }

        private readonly string TAG = string.Format("{0} {1}", DORVIREN.MINDAMobile.Core.Domain.MobileAppConstants.TAG, "EnterDoseDateActivity");
    }
}
