/*
 * An Android screen that collects a treatment's dose amount and unit, the number of doses, the
 * repeat frequency, the first-dose date and time or the doses already given, and the milk and meat
 * withholding periods. Initialise wires up the widgets and their handlers. OnResume can reload the
 * view model, applies any recent-treatment prefill passed as JSON in the intent, redraws every
 * section and places focus. Each edit handler writes its value into ViewModel and then recomputes
 * the dependent parts: the summary, the first-dose rows, the return-to-vat text and the Next
 * button; any schedule edit also clears the recorded doses-given answer. NextButton_Click
 * validates the input, may ask in a dialog whether first doses were given and re-enters itself
 * with the answer, then opens the next screen or the summary screen.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Linq;
using static Android.Widget.AdapterView;
using static Android.Widget.CompoundButton;
using static Android.Widget.DatePicker;
using static Android.Widget.SeekBar;
using static Android.Widget.TextView;
using static Android.Widget.TimePicker;
using static Android.Views.View;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The screen is fixed to portrait and handles orientation changes itself, so it is not
    /// recreated. AdjustResize makes the soft keyboard resize the layout rather than overlay it.
    /// </summary>
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation,
        Label = "Treatment details", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class HealthTreatmentDetailsActivity : WorkflowStepBaseActivity, IOnDateChangedListener, IOnTimeChangedListener
    {
        /// <summary>
        /// Intent extra key holding the resource id of the view that should get focus on resume. It
        /// is read through _initialFocus.
        /// </summary>
        public const string FocusedViewIntentExtra = "FocusedView";

        /// <summary>
        /// Intent extra key holding a JSON-serialised RecentTreatmentViewModel used to prefill
        /// fields. OnResume removes it once read.
        /// </summary>
        public const string RecentTreatmentIntentExtra = "RecentTreatment";

        /// <summary>
        /// Screen opened by Next when not editing. It is virtual, so a subclass can substitute
        /// another screen.
        /// </summary>
        protected virtual Type NextScreenType => typeof(HealthEventGivenByActivity);

        /// <summary>
        /// Screen opened by Next when IsEdit is true, which is also why the button then reads Done.
        /// </summary>
        protected virtual Type SummaryScreenType => typeof(HealthSummaryActivity);

        public HealthTreatmentDetailsViewModel ViewModel { get; set; }

        /// <summary>
        /// Read from the current intent on every access. Falls back to the dose amount field when
        /// the extra is absent.
        /// </summary>
        private int _initialFocus => Intent.GetIntExtra(FocusedViewIntentExtra, Resource.Id.editText_DoseAmount);

        protected override string ScreenTitle => ViewModel.Title;

        private Spinner _spinnerNumberDoses;

        private Spinner _spinnerUnits;

        private TextView _firstDoseLabel;

        private Spinner _spinnerInterval;

        private DatePicker _firstDoseDatePicker;

        private TimePicker _firstDoseTimePicker;

        /// <summary>
        /// Builds a new adapter on every read from ViewModel.DosesGivenArray(), so each assignment
        /// picks up the options for the current schedule. SelectDosesGiven_SpinnerClicked treats
        /// position 0 as nothing chosen and position n as n-1 doses given.
        /// </summary>
        private ArrayAdapter _dosesAdapter
        {
            get
            {
                return new ArrayAdapter<string>(this, Resource.Layout.spinner_text_row, ViewModel.DosesGivenArray());
            }
        }

        private Spinner _dosesGivenSpinner;

        private View _dosesGivenPromptButton;


        /// <summary>
        /// False while RefreshSchedule sets the pickers from code, so OnDateChanged and
        /// OnTimeChanged ignore those callbacks instead of resetting the doses-given answer.
        /// </summary>
        private bool _shouldChangeDateOrTime;

        public HealthTreatmentDetailsActivity() : base(Resource.Layout.health_treatmentdetails)
        {
        }

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HealthTreatmentDetailsActivity)}";
        /// <summary>
        /// Starts true so the first resume loads data. OnResume clears it, and Back or a completed
        /// Next sets it again. The next resume after those reloads ViewModel, while any other
        /// resume keeps the edits in progress and only redraws them.
        /// </summary>
        private bool _shouldResetDataOnResume = true;

        protected override void Initialise()
        {
            // In edit mode Next returns to the summary screen, hence the Done label.
            Next.Text = IsEdit ? "Done" : "Next";
            Next.Click += NextButton_Click;

            // IME Next on these three fields moves focus along the NextFocusForwardId chain set
            // below. The meat field uses Done, which the EditorAction handler in
            // InitialiseWithholding turns into a Next click.
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).ImeOptions =
                FindViewById<EditText>(Resource.Id.editText_Frequency).ImeOptions =
                FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).ImeOptions = ImeAction.Next;

            // Default forward chain is dose amount, then frequency, then milk, then meat.
            // UpdateFrequency rewires the first two links depending on the number of doses and
            // whether the first-dose row is shown.
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).NextFocusForwardId = Resource.Id.editText_Frequency;
            FindViewById<EditText>(Resource.Id.editText_Frequency).NextFocusForwardId = Resource.Id.editText_MilkWithholdingPeriod;
            FindViewById<Spinner>(Resource.Id.spinner_doseGiven).NextFocusForwardId = Resource.Id.editText_MilkWithholdingPeriod;
            FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).NextFocusForwardId = Resource.Id.editText_MeatWithholdingPeriod;
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).ImeOptions = ImeAction.Done;
            // Selecting all text on focus lets typing replace a loaded or prefilled value without
            // deleting it first.
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).SetSelectAllOnFocus(true);
            FindViewById<EditText>(Resource.Id.editText_Frequency).SetSelectAllOnFocus(true);
            FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).SetSelectAllOnFocus(true);
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).SetSelectAllOnFocus(true);

            // InitialiseSchedule assigns _dosesGivenSpinner and _dosesGivenPromptButton, which
            // RefreshDosage and ResetDosesGiven dereference. All three sections must therefore be
            // initialised before any refresh or reset runs.
            InitialiseDosage();
            InitialiseSchedule();
            InitialiseWithholding();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Not sure why it would ever get to this state but it has
            if (string.IsNullOrEmpty(ViewModel.BatchEventWithData.Data.TreatmentCode))
            {
                Finish();
                return;
            }

            // Make sure we start fresh if we're not coming back from a later screen
            ViewModel.RecentTreatment = null;

            // The extra is removed once read, so a later resume with the same intent does not
            // prefill again over the user's edits.
            string recentTreatmentData = Intent.GetStringExtra(RecentTreatmentIntentExtra);

            if (recentTreatmentData != null)
            {
                Intent.RemoveExtra(RecentTreatmentIntentExtra);

                try
                {
                    // A JsonSerializationException is logged and leaves RecentTreatment null. The
                    // fields are then shown without prefill markers.
                    ViewModel.RecentTreatment = JsonConvert.DeserializeObject<RecentTreatmentViewModel>(recentTreatmentData);
                }
                catch (JsonSerializationException e)
                {
                    LogHelper.Error(nameof(HealthTreatmentDetailsActivity), "Got a recent treatment but couldn't deserialise", e);
                }
            }

            // ReloadData runs after RecentTreatment is assigned, so any prefill is already
            // available to the reload. When skipped, the values in progress are kept and only
            // redrawn.
            if (_shouldResetDataOnResume)
            {
                ViewModel.ReloadData();
            }

            _shouldResetDataOnResume = false;

            // RefreshDosage also runs UpdateFrequency and UpdateFirstDosesLayout. UpdateNext comes
            // last so it sees every refreshed value.
            RefreshDosage();
            RefreshSchedule();
            RefreshWithholding();
            UpdateNext();

            // Make sure the right input has focus
            if (_initialFocus == Resource.Id.editText_Frequency && ViewModel.NumberOfDoses == 1)
            {
                FindViewById(Resource.Id.editText_DoseAmount).RequestFocus();
                ShowKeyboard(CurrentFocus);
            }
            else if (_initialFocus == Resource.Id.spinner_doseGiven)
            {
                if (!ViewModel.CanGiveMultipleDoses())
                {
                    FindViewById(Resource.Id.firstDoseLayout).RequestFocus();
                }
                else
                {
                    FindViewById(Resource.Id.spinner_doseGiven).RequestFocus();
                }

                HideKeyboard();
            }
            else
            {
                FindViewById(_initialFocus).RequestFocus();
                ShowKeyboard(CurrentFocus);
            }

            // Prefill markers are shown only when a recent treatment was applied on this resume.
            // Otherwise they are cleared, so markers from an earlier resume do not linger.
            if (ViewModel.RecentTreatment != null)
            {
                HighlightPrefilledFields();
            }
            else
            {
                UnhighlightPrefilledFields();
            }
        }

        private void HighlightPrefilledFields()
        {
            // The icon is sized to 20 dp square in pixels; at density 2.0 that gives 40 by 40 px.
            // SetCompoundDrawables uses the drawable's bounds as set, so they must be set first.
            Drawable icon = ContextCompat.GetDrawable(this, Resource.Drawable.ic_mini_edit_user_recorded);

            icon.SetBounds(0, 0, (int)(20 * Resources.DisplayMetrics.Density), (int)(20 * Resources.DisplayMetrics.Density));

            // Each field is marked only when its prefill value is non-null. Number of doses is a
            // spinner, so it shows a separate icon view instead of a compound drawable.
            if (ViewModel.RecentTreatment.DoseAmount != null)
            {
                FindViewById<EditText>(Resource.Id.editText_DoseAmount).SetCompoundDrawables(null, null, icon, null);
            }

            if (ViewModel.RecentTreatment.NumberOfDoses != null)
            {
                FindViewById(Resource.Id.led_selectReadingsPrefilledIcon).Visibility = ViewStates.Visible;
            }

            if (ViewModel.RecentTreatment.Frequency != null)
            {
                FindViewById<TextView>(Resource.Id.editText_Frequency).SetCompoundDrawables(null, null, icon, null);
            }

            if (ViewModel.RecentTreatment.MilkWithholdingPeriod != null)
            {
                FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).SetCompoundDrawables(null, null, icon, null);
            }

            if (ViewModel.RecentTreatment.MeatWithholdingPeriod != null)
            {
                FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).SetCompoundDrawables(null, null, icon, null);
            }
        }

        private void UnhighlightPrefilledFields()
        {
            // Clears every marker unconditionally, whichever fields were marked before.
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).SetCompoundDrawables(null, null, null, null);
            FindViewById(Resource.Id.led_selectReadingsPrefilledIcon).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.editText_Frequency).SetCompoundDrawables(null, null, null, null);
            FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).SetCompoundDrawables(null, null, null, null);
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).SetCompoundDrawables(null, null, null, null);
        }

        private void UpdateNext()
        {
            // Called after each edit and from EnableInteractionInternal. Next is enabled only when
            // interaction is allowed and ViewModel.CanNext holds.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            // Going back means the next resume of this screen reloads the view model.
            _shouldResetDataOnResume = true;
            base.BackButton_Click(sender, e);
        }

        private void NextButton_Click(object sender, EventArgs args)
        {
            // Interaction stays disabled through the whole flow. The invalid path re-enables it
            // directly, and the dialog paths hand EnableInteraction to DialogContentHelper.Build.
            DisableInteraction();

            // UpdateEvent runs before CanNext and the validation messages are read, so both labels
            // show the results for the current input.
            ViewModel.UpdateEvent();
            UpdateNext();

            FindViewById<TextView>(Resource.Id.tx_dosageAmountValidationResult).Text = ViewModel.DosageAmountValidationResult;
            FindViewById<TextView>(Resource.Id.tx_scheduleValidationResult).Text = ViewModel.ScheduleValidationResult;

            if (!ViewModel.CanNext)
            {
                // Default dialog behaviour is to refocus the view previously being used so little hack to make sure that doesn't happen
                if (!ViewModel.DosageAmountSatisifed)
                {
                    // Focus goes to the first failing input: dose amount is checked before
                    // frequency. Frequency is checked only when there is more than one dose.
                    FindViewById<EditText>(Resource.Id.editText_DoseAmount).RequestFocus();
                }
                else if (ViewModel.NumberOfDoses > 1 && !ViewModel.ScheduleValid)
                {
                    FindViewById<EditText>(Resource.Id.editText_Frequency).RequestFocus();
                }

                EnableInteraction();

                return;
            }

            // When a first dose can be given but FirstDoseGiven is still unanswered, a dialog
            // asks. The variant depends on whether all doses, several doses or only one dose can
            // be given. Each dialog button sets FirstDoseGiven and calls this method again with
            // the same sender and args. The rerun then skips the prompt and reaches
            // AdministerGivableDoses.
            if (ViewModel.CanGiveFirstDose())
            {
                if (ViewModel.FirstDoseGiven == null)
                {
                    ViewModel.HasPlannedTreatmentsBeenReviewed = false;

                    if (ViewModel.CanGiveAllDoses())
                    {
                        LogHelper.Info(TAG, "Prompting for first dose given - all");
                        DialogContentHelper.Build(ViewModel.GiveAllFirstDosesDialog, this, PositiveFirstDoseDialogClick(sender, args), NegativeFirstDoseDialogClick(sender, args), EnableInteraction).Show();
                    }
                    else if (ViewModel.CanGiveMultipleDoses())
                    {
                        LogHelper.Info(TAG, "Prompting for first dose given - some");
                        DialogContentHelper.Build(ViewModel.GiveSomeFirstDosesDialog, this, PositiveFirstDoseDialogClick(sender, args), NegativeFirstDoseDialogClick(sender, args), EnableInteraction).Show();
                    }
                    else
                    {
                        LogHelper.Info(TAG, "Prompting for first dose given");
                        DialogContentHelper.Build(ViewModel.GiveFirstDoseDialog, this, PositiveFirstDoseDialogClick(sender, args), NegativeFirstDoseDialogClick(sender, args), EnableInteraction).Show();
                    }

                    // Leaves without navigating; the dialog callbacks re-run this method with the
                    // answer.
                    return;
                }
                else
                {
                    LogHelper.Info(TAG, "Administering doses from dialog");
                    // Reached when FirstDoseGiven is true or false, set either by a dialog answer
                    // or by the on-screen radio buttons and doses-given spinner.
                    ViewModel.AdministerGivableDoses();
                }
            }
            else
            {
                LogHelper.Info(TAG, "Not giving a first dose as this time is invalid");
                // When no first dose can be given, any earlier answer is dropped so it is not
                // recorded.
                ViewModel.FirstDoseGiven = null;
            }

            // The second UpdateEvent writes the first-dose outcome into the event before leaving.
            // The flag makes a later return to this screen reload.
            ViewModel.UpdateEvent();
            _shouldResetDataOnResume = true;

            var intent = new Intent(this, IsEdit ? SummaryScreenType : NextScreenType);
            // ReorderToFront brings an existing instance of the target activity forward instead of
            // stacking a new one.
            intent.SetFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }

        /// <summary>
        /// The returned handler captures the original sender and args, so the re-entry behaves like
        /// the first click. Answering no records the first dose as not given.
        /// </summary>
        private EventHandler<DialogClickEventArgs> NegativeFirstDoseDialogClick(object sender, EventArgs args)
        {
            return (s, e) =>
            {
                ViewModel.FirstDoseGiven = false;
                NextButton_Click(sender, args);
            };
        }

        /// <summary>
        /// Answering yes sets DosesGivenAmount to every planned dose that can be given, so one tap
        /// covers the all and some variants alike.
        /// </summary>
        private EventHandler<DialogClickEventArgs> PositiveFirstDoseDialogClick(object sender, EventArgs args)
        {
            return (s, e) =>
            {
                ViewModel.FirstDoseGiven = true;
                ViewModel.DosesGivenAmount = ViewModel.GetNumberOfPlannedDosesThatAreAbleToBeGiven();
                NextButton_Click(sender, args);
            };
        }

        /// <summary>
        /// Recomputes Next whenever the base class re-enables interaction, so the button again
        /// follows CanNext.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            UpdateNext();
        }

        private void InitialiseDosage()
        {
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).TextChanged += DosageAmount_TextChanged;

            _spinnerNumberDoses = FindViewById<Spinner>(Resource.Id.led_selectReadings);

            // Items are the strings 1 to 20, so position p means p+1 doses. This matches
            // SetSelection(NumberOfDoses - 1) in RefreshDosage; for example, 3 doses is position
            // 2.
            ArrayAdapter adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text_row, Enumerable.Range(1, 20).Select(x => x.ToString()).ToArray());
            _spinnerNumberDoses.Adapter = adapter;
            _spinnerNumberDoses.ItemSelected += NumberDoses_ItemSelected;
            _spinnerNumberDoses.Focusable = true;
            // Touching the spinner hides the keyboard and opens the dropdown directly. Focus is
            // cleared whenever a child view is removed from the spinner.
            _spinnerNumberDoses.Touch += SpinnerNumberDoses_Touch;
            _spinnerNumberDoses.ChildViewRemoved += (s, e) =>
            {
                _spinnerNumberDoses.ClearFocus();
            };

            _spinnerUnits = FindViewById<Spinner>(Resource.Id.spinner_Units);

            // Unit positions follow the order of ViewModel.Units. DosageUnit_ItemSelected casts
            // the position straight to DosageUnits, so this order must match the enum's values.
            var spinnerAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text_row, ViewModel.Units.Select(x => x.Description()).ToArray());
            _spinnerUnits.Adapter = spinnerAdapter;
            _spinnerUnits.ItemSelected += DosageUnit_ItemSelected;

            _firstDoseLabel = FindViewById<TextView>(Resource.Id.label_FirstDose);
        }

        private void SpinnerNumberDoses_Touch(object sender, TouchEventArgs e)
        {
            HideKeyboard();
            _spinnerNumberDoses.PerformClick();
        }

        private void RefreshDosage()
        {
            // Setting Text fires DosageAmount_TextChanged, which writes the same value back into
            // ViewModel and refreshes Next.
            FindViewById<EditText>(Resource.Id.editText_DoseAmount).Text = ViewModel.DoseAmount;
            FindViewById<TextView>(Resource.Id.tx_dosageSummary).Text = ViewModel.DosageSummary;

            // The selection is set only when a count is displayed, since NumberOfDoses.Value
            // throws when NumberOfDoses is null.
            if (!string.IsNullOrEmpty(ViewModel.NumberOfDosesDisplay))
            {
                _spinnerNumberDoses.SetSelection(ViewModel.NumberOfDoses.Value - 1, true);
            }

            _spinnerUnits.SetSelection(ViewModel.Units.IndexOf(ViewModel.DoseUnit), true);
            // When the first-dose question is already answered, the doses-given spinner is rebuilt
            // and raised above the prompt. The position is the number of administered planned
            // doses plus 1, because position 0 is the unselected entry; for example, 2
            // administered doses selects position 3.
            if (ViewModel.FirstDoseGiven != null)
            {
                _dosesGivenSpinner.BringToFront();
                _dosesGivenSpinner.Adapter = _dosesAdapter;
                _dosesGivenSpinner.SetSelection(ViewModel.Event.GetAdministeredPlannedDoses().Count + 1, true);
            }

            UpdateDosageSummary();
            UpdateFrequency();
        }

        private void UpdateFrequency()
        {
            // A single dose hides both frequency rows, and dose amount then forwards focus to milk
            // withholding. With more doses, frequency forwards to the doses-given spinner only
            // when firstDoseRow is currently visible.
            if (ViewModel.NumberOfDoses == 1)
            {
                FindViewById(Resource.Id.frequencyRow).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.every_frequencyRow).Visibility = ViewStates.Gone;
                FindViewById<EditText>(Resource.Id.editText_DoseAmount).NextFocusForwardId = Resource.Id.editText_MilkWithholdingPeriod;
            }
            else
            {
                FindViewById(Resource.Id.frequencyRow).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.every_frequencyRow).Visibility = ViewStates.Visible;

                FindViewById<EditText>(Resource.Id.editText_DoseAmount).NextFocusForwardId = Resource.Id.editText_Frequency;
                FindViewById<EditText>(Resource.Id.editText_Frequency).NextFocusForwardId = FindViewById<View>(Resource.Id.firstDoseRow).Visibility == ViewStates.Visible ?
                    Resource.Id.spinner_doseGiven : Resource.Id.editText_MilkWithholdingPeriod;
            }

            // The schedule message is left unchanged while frequency is blank on a multi-dose
            // schedule.
            if (!string.IsNullOrWhiteSpace(ViewModel.Frequency) || ViewModel.NumberOfDoses == 1)
            {
                FindViewById<TextView>(Resource.Id.tx_scheduleValidationResult).Text = ViewModel.ScheduleValidationResult;
            }

            UpdateFirstDosesLayout();
        }

        private void NumberDoses_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            // Returning early when the count is unchanged keeps a SetSelection with the current
            // value from resetting the doses-given answer.
            int selected = int.Parse(_spinnerNumberDoses.GetItemAtPosition(e.Position).ToString());
            if (selected == ViewModel.NumberOfDoses)
            {
                return;
            }

            ViewModel.NumberOfDoses = int.Parse(_spinnerNumberDoses.GetItemAtPosition(e.Position).ToString());
            // Highlights the chosen row, then removes touch-mode focusability and clears focus
            // from the spinner.
            _spinnerNumberDoses.SelectedView.SetBackgroundColor(Resources.GetColor(Resource.Color.mindaPaleLavender));
            _spinnerNumberDoses.FocusableInTouchMode = false;
            _spinnerNumberDoses.ClearFocus();

            // A new dose count invalidates the doses-given answer. UpdateFrequency then re-lays
            // out the frequency rows and the first-dose rows before return-to-vat and Next are
            // refreshed.
            UpdateDosageSummary();
            ResetDosesGiven();
            UpdateFrequency();
            UpdateReturnToVat();
            UpdateNext();
        }


        private void DosageAmount_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            var amount = FindViewById<EditText>(Resource.Id.editText_DoseAmount).Text;

            ViewModel.DoseAmount = amount;

            UpdateNext();

            var textAmountValidationResult = FindViewById<TextView>(Resource.Id.tx_dosageAmountValidationResult);

            // The validation label only updates live once it already shows text, which happens
            // after a failed Next. Errors therefore do not appear before the first attempt.
            if (!String.IsNullOrWhiteSpace(textAmountValidationResult.Text))
            {
                textAmountValidationResult.Text = ViewModel.DosageAmountValidationResult;
            }

            UpdateDosageSummary();
        }

        private void DosageUnit_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            ViewModel.DoseUnit = (DosageUnits)e.Position;

            UpdateDosageSummary();
        }

        private void UpdateDosageSummary()
        {
            FindViewById<TextView>(Resource.Id.tx_dosageSummary).Text = ViewModel.DosageSummary;
        }

        private void InitialiseSchedule()
        {
            // Interval spinner positions index ViewModel.Intervals, as the milk unit spinner's do.
            FindViewById<TextView>(Resource.Id.editText_Frequency).TextChanged += Frequency_TextChanged;
            _spinnerInterval = FindViewById<Spinner>(Resource.Id.spinner_Interval);
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text_row, ViewModel.Intervals.Select(x => x.Description()).ToArray());
            _spinnerInterval.Adapter = adapter;
            _spinnerInterval.ItemSelected += Interval_ItemSelected;
            _firstDoseDatePicker = FindViewById<DatePicker>(Resource.Id.firstDoseDatePicker);
            _firstDoseTimePicker = FindViewById<TimePicker>(Resource.Id.firstDoseTimePicker);
            // Times are picked in 12-hour format.
            _firstDoseTimePicker.SetIs24HourView(Java.Lang.Boolean.False);
            // Yes records one dose given and no records zero. Unchecking fires this event too, but
            // the handlers act only when a button becomes checked.
            FindViewById<RadioButton>(Resource.Id.rb_doseGiven_yes).CheckedChange += (s, e) =>
            {
                if (e.IsChecked)
                {
                    ViewModel.FirstDoseGiven = true;
                    ViewModel.DosesGivenAmount = 1;
                }
            };

            FindViewById<RadioButton>(Resource.Id.rb_doseGiven_no).CheckedChange += (s, e) =>
            {
                if (e.IsChecked)
                {
                    ViewModel.FirstDoseGiven = false;
                    ViewModel.DosesGivenAmount = 0;
                }
            };

            // The prompt text sits behind the spinner in the layout. Tapping it opens the spinner
            // with _dosesGivenAmountPromptClicked set.
            _dosesGivenPromptButton = FindViewById(Resource.Id.textView_doseGiven_prompt);
            _dosesGivenPromptButton.Click += DosesGivenPromptButton_Click;

            _dosesGivenSpinner = FindViewById<Spinner>(Resource.Id.spinner_doseGiven);
            _dosesGivenSpinner.Adapter = _dosesAdapter;
            _dosesGivenSpinner.ItemSelected += SelectDosesGiven_SpinnerClicked;

            _dosesGivenSpinner.Focusable = true;
            _dosesGivenSpinner.Touch += DosesGivenSpinner_Touch;
            _dosesGivenSpinner.ChildViewRemoved += (s, e) =>
            {
                SafeRunOnUiThread(() =>
                {
                    _dosesGivenSpinner.ClearFocus();

                    if (ViewModel.FirstDoseGiven == null)
                    {
                        // When this spinner is selected it takes focus, that messes around with the intended order of the doses given radio buttons and spinner
                        // So when it leaves focus, if we haven't selected an option on the spinner,
                        // we put the doses given prompt text back on top where it should be (it's behind the spinner in the layout)
                        _dosesGivenPromptButton.BringToFront();
                    }
                });
            };
        }

        private void DosesGivenSpinner_Touch(object sender, TouchEventArgs e)
        {
            PerformDosesGivenClick();
        }

        /// <summary>
        /// Set when the dropdown is opened from the prompt, so the next selection counts as an
        /// answer even while FirstDoseGiven is null. It is cleared after every selection event.
        /// </summary>
        private bool _dosesGivenAmountPromptClicked = false;
        private void DosesGivenPromptButton_Click(object sender, EventArgs evt)
        {
            _dosesGivenAmountPromptClicked = true;
            PerformDosesGivenClick();
        }

        private void PerformDosesGivenClick()
        {
            HideKeyboard();
            _dosesGivenSpinner.PerformClick();
        }

        private void SelectDosesGiven_SpinnerClicked(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Position 0 is the unselected entry. It resets the answer only if an amount was
            // recorded, so repeated position-0 events do nothing.
            if (e.Position == 0)
            {
                if (ViewModel.DosesGivenAmount != null)
                {
                    ResetDosesGiven();
                }
            }
            else if (e.Position > 0)
            {
                // Position p means p-1 doses given; for example, position 1 means 0 doses and
                // position 3 means 2 doses.
                ViewModel.DosesGivenAmount = e.Position - 1;

                _dosesGivenSpinner.SelectedView.SetBackgroundColor(Resources.GetColor(Resource.Color.mindaPaleLavender));

                // FirstDoseGiven is derived (amount > 0) only when the dropdown was opened from
                // the prompt or the question was already answered. Otherwise the amount is stored
                // but the question stays unanswered.
                if (_dosesGivenAmountPromptClicked || ViewModel.FirstDoseGiven.HasValue)
                {
                    ViewModel.FirstDoseGiven = ViewModel.DosesGivenAmount > 0;
                    SafeRunOnUiThread(() => _dosesGivenSpinner.BringToFront());
                }
                _dosesGivenSpinner.FocusableInTouchMode = false;
            }
            _dosesGivenAmountPromptClicked = false;
            SafeRunOnUiThread(() => { _dosesGivenSpinner.ClearFocus(); });
        }

        private void RefreshSchedule()
        {
            // Setting Text fires Frequency_TextChanged, whose equality check stops a reset when
            // the value is unchanged.
            FindViewById<TextView>(Resource.Id.editText_Frequency).Text = ViewModel.Frequency;

            // The interval spinner moves to position 1 only for hours. Otherwise its current
            // selection is left as it is.
            if (ViewModel.IsFrequencyInHours)
            {
                _spinnerInterval.SetSelection(1, true);
            }

            // The radios mirror the three-state FirstDoseGiven, so null leaves both unchecked.
            FindViewById<RadioButton>(Resource.Id.rb_doseGiven_yes).Checked = ViewModel.FirstDoseGiven ?? false;
            FindViewById<RadioButton>(Resource.Id.rb_doseGiven_no).Checked = ViewModel.FirstDoseGiven == false;

            // Guards the programmatic picker updates below. DatePicker months are zero-based, so
            // March (3) is passed as 2.
            _shouldChangeDateOrTime = false;

            _firstDoseDatePicker.Init(
                ViewModel.FirstDoseDate.Year, ViewModel.FirstDoseDate.Month - 1, ViewModel.FirstDoseDate.Day, this);

            // MinDate takes milliseconds since the Unix epoch.
            _firstDoseDatePicker.MinDate = new DateTimeOffset(ViewModel.MinimumFirstDoseDate).ToUnixTimeMilliseconds();

            // The time listener is detached while hour and minute are set, then reattached, so
            // neither assignment triggers OnTimeChanged.
            _firstDoseTimePicker.SetOnTimeChangedListener(null);
            _firstDoseTimePicker.CurrentHour = Java.Lang.Integer.ValueOf(ViewModel.FirstDoseDate.Hour);
            _firstDoseTimePicker.CurrentMinute = Java.Lang.Integer.ValueOf(ViewModel.FirstDoseDate.Minute);
            _firstDoseTimePicker.Invalidate();
            _firstDoseTimePicker.SetOnTimeChangedListener(this);

            _shouldChangeDateOrTime = true;
        }

        public void OnDateChanged(DatePicker datePicker, int year, int month, int day)
        {
            // A change made by the user invalidates the doses-given answer and recomputes
            // FirstDoseDate from both pickers.
            if (_shouldChangeDateOrTime)
            {
                ResetDosesGiven();
                UpdateFirstDoseDate();
            }
        }

        public void OnTimeChanged(TimePicker timePicker, int hour, int minute)
        {
            if (_shouldChangeDateOrTime)
            {
                ResetDosesGiven();
                UpdateFirstDoseDate();
            }
        }

        private void Interval_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Returning early when the interval is unchanged stops repeat selection events from
            // resetting the doses-given answer.
            if (ViewModel.Intervals[e.Position] == ViewModel.FrequencyUnit)
            {
                return;
            }

            ViewModel.FrequencyUnit = ViewModel.Intervals[e.Position];
            ResetDosesGiven();
            UpdateFirstDosesLayout();
            UpdateNext();
        }

        private void Frequency_TextChanged(object sender, EventArgs e)
        {
            string freq = FindViewById<EditText>(Resource.Id.editText_Frequency).Text;
            // Matching text, such as the value RefreshSchedule just set, changes nothing.
            if (freq == ViewModel.Frequency)
            {
                return;
            }

            ViewModel.Frequency = freq;

            // A blank frequency skips UpdateFrequency, so the rows and the schedule message stay
            // as they were, while the first-dose layout is still recomputed.
            if (!String.IsNullOrWhiteSpace(ViewModel.Frequency))
            {
                UpdateFrequency();
            }

            ResetDosesGiven();
            UpdateFirstDosesLayout();
            UpdateReturnToVat();
            UpdateNext();
        }

        private void UpdateFirstDoseDate()
        {
            // Combines the picked day at 00:00 with the picker's hour and minute; 14 h 30 min
            // added gives that day at 14:30, marked as local time.
            var date = _firstDoseDatePicker.DateTime.Date;
            date = date.AddHours(_firstDoseTimePicker.CurrentHour.IntValue()).AddMinutes(_firstDoseTimePicker.CurrentMinute.IntValue());

            ViewModel.FirstDoseDate = DateTime.SpecifyKind(date, DateTimeKind.Local);

            UpdateFirstDosesLayout();
            UpdateReturnToVat();
        }

        private void ResetDosesGiven()
        {
            // Clears both halves of the answer, rebuilds the spinner's options for the current
            // schedule, unchecks the radios and puts the prompt back on top of the spinner.
            ViewModel.DosesGivenAmount = null;
            ViewModel.FirstDoseGiven = null;
            _dosesGivenSpinner.Adapter = _dosesAdapter;
            FindViewById<RadioGroup>(Resource.Id.rg_doseGiven).ClearCheck();

            SafeRunOnUiThread(() =>
            {
                _dosesGivenPromptButton.BringToFront();
            });
        }

        private void UpdateFirstDosesLayout()
        {
            // Three layouts: a first dose that can be given as several doses shows the doses-given
            // row; a single givable dose shows the date and time row; otherwise both rows are
            // hidden and the answer is reset.
            if (ViewModel.CanGiveFirstDose())
            {
                if (ViewModel.CanGiveMultipleDoses())
                {
                    FindViewById(Resource.Id.firstDoseRow).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.firstDoseDateTimeRow).Visibility = ViewStates.Gone;
                    // Clearing the group raises only unchecked events, which the radio handlers
                    // ignore, so ViewModel is not changed here.
                    FindViewById<RadioGroup>(Resource.Id.rg_doseGiven).ClearCheck();
                }
                else
                {
                    FindViewById(Resource.Id.firstDoseDateTimeRow).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.firstDoseRow).Visibility = ViewStates.Gone;
                }
            }
            else
            {
                FindViewById(Resource.Id.firstDoseDateTimeRow).Visibility = FindViewById(Resource.Id.firstDoseRow).Visibility = ViewStates.Gone;
                ResetDosesGiven();
            }
        }

        private Spinner _spinnerMilkWithholdingUnit;

        private void InitialiseWithholding()
        {
            // Milk unit positions index the same ViewModel.Intervals list as the frequency
            // interval spinner.
            _spinnerMilkWithholdingUnit = FindViewById<Spinner>(Resource.Id.spinner_MilkUnit);
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_text_row, ViewModel.Intervals.Select(x => x.Description()).ToArray());
            _spinnerMilkWithholdingUnit.Adapter = adapter;
            _spinnerMilkWithholdingUnit.ItemSelected += MilkUnit_ItemSelected;

            FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).TextChanged += MilkWithholding_TextChanged;
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).TextChanged += MeatWithholding_TextChanged;
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).EditorAction += (object sender, EditorActionEventArgs e) =>
            {
                // This has to check for done or next because it can't know what activity it's in and one needs to be able to continue immediately
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    // Runs whatever click handlers button_Next has, so finishing the last field
                    // can advance the screen.
                    FindViewById<Button>(Resource.Id.button_Next).PerformClick();
                }
                else
                {
                    // Other actions are left unhandled so their default behaviour applies.
                    e.Handled = false;
                }
            };
        }

        private void RefreshWithholding()
        {
            // Setting these texts fires the withholding TextChanged handlers, which write the same
            // values back into ViewModel.
            FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).Text = ViewModel.MilkWithholdingPeriod;
            FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).Text = ViewModel.MeatWithholdingPeriod;
            FindViewById<TextView>(Resource.Id.float_text).Text = ViewModel.ReturnToVatSummary;

            _spinnerMilkWithholdingUnit.SetSelection(ViewModel.Intervals.IndexOf(ViewModel.MilkWithholdingInterval), true);

            UpdateReturnToVat();
        }

        private void MilkWithholding_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            ViewModel.MilkWithholdingPeriod = FindViewById<EditText>(Resource.Id.editText_MilkWithholdingPeriod).Text;

            UpdateReturnToVat();
            UpdateNext();
        }

        private void MilkUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            ViewModel.MilkWithholdingInterval = ViewModel.Intervals[e.Position];

            UpdateReturnToVat();
            UpdateNext();
        }

        /// <summary>
        /// The meat period is only stored; here it changes neither the return-to-vat text nor Next.
        /// </summary>
        private void MeatWithholding_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            ViewModel.MeatWithholdingPeriod = FindViewById<EditText>(Resource.Id.editText_MeatWithholdingPeriod).Text;
        }

        private void UpdateReturnToVat()
        {
            FindViewById<TextView>(Resource.Id.float_text).Text = ViewModel.ReturnToVatSummary;
            // The return-to-vat line is hidden when the summary is null or empty, and shown
            // otherwise.
            FindViewById(Resource.Id.float_text).Visibility = string.IsNullOrEmpty(ViewModel.ReturnToVatSummary) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
