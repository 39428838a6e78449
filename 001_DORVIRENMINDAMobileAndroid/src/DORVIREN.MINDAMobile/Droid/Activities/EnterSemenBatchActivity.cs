/*
 * Lets the user enter a semen batch code for a mating event. Each text change copies the text into
 * EnterSemenBatchViewModel, colours the field black or red according to NoInvalidCharacters, and
 * re-checks whether Next is enabled. Next, or the keyboard's Done or Next action, validates the
 * code and updates the event. It then opens the summary when editing, the cows-to-mate selection
 * when the view model has cows to mate, and the mating cow chooser otherwise. An invalid code
 * shows a dialog instead.
 */
using System;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Android.Utilities;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities;
using TextChangedEventArgs = Android.Text.TextChangedEventArgs;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Semen batch", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnterSemenBatchActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// The animal header is shown only when an existing event is being edited.
        /// </summary>
        protected override bool ShowAnimalHeader => IsEdit;

        public EnterSemenBatchViewModel ViewModel { get; set; }

        public EnterSemenBatchActivity() : base(Resource.Layout.activity_enter_batch_number)
        {
        }

        protected override void OnResume()
        {
            // ShowKeyboard is overridden below to set the window's soft input mode.
            // ViewModel.Initialise runs after base.OnResume, and then the stored code is written
            // back into the field, which raises TextChanged and so refreshes the colour and the
            // Next button.
            ShowKeyboard(FindViewById<EditText>(Resource.Id.semen_batch_number));
            base.OnResume();
            ViewModel.Initialise();
            FindViewById<EditText>(Resource.Id.semen_batch_number).SetText(ViewModel.SemenBatchCode);
        }

        protected override void OnPause()
        {
            HideKeyboard(FindViewById<EditText>(Resource.Id.semen_batch_number), HideSoftInputFlags.None);
            base.OnPause();
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;

            Next.Click += NextButton_Click;
            // When editing, the Next button is relabelled Done.
            if (IsEdit)
            {
                var doneButton = (TextView)Next;
                doneButton.Text = "Done";
            }

            var semenBatchNumber = (TextView)FindViewById<EditText>(Resource.Id.semen_batch_number);
            semenBatchNumber.TextChanged += SemenBatchNumber_TextChanged;
            // The three nested small tags shrink the hint. The filters upper-case the input and
            // cap its length at MaxFieldLength, so typing "ab12" shows "AB12".
            semenBatchNumber.HintFormatted = global::Android.Text.Html.FromHtml("<small><small><small>" + ViewModel.FormatHelperText + "</small></small></small>");
            semenBatchNumber.SetHintTextColor(ApplicationContext.Resources.GetColor(Resource.Color.hint_text));
            semenBatchNumber.SetFilters(new IInputFilter[] { new InputFilterAllCaps(), new InputFilterLengthFilter(ViewModel.MaxFieldLength) });

            ((TextView)FindViewById<EditText>(Resource.Id.semen_batch_number)).EditorAction += (sender, e) =>
            {
                // Keyboard Done and Next actions go through the button's handler; any other action
                // ID is ignored.
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    NextButton_Click(sender, e);
                }
            };
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            // After the base class re-enables interaction, Next is re-derived, because it also
            // depends on CanNext.
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // For example, with interaction on but CanNext false, the button stays disabled.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }

        private void SemenBatchNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.SemenBatchCode = ((TextView)FindViewById<EditText>(Resource.Id.semen_batch_number)).Text;
            UpdateNextButton();
            // Invalid characters turn the text red as the user types, before any validation on
            // Next.
            if (ViewModel.NoInvalidCharacters)
            {
                SafeRunOnUiThread(() =>
                {
                    ((TextView)FindViewById<EditText>(Resource.Id.semen_batch_number)).SetTextColor(global::Android.Graphics.Color.Black);
                });
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    ((TextView)FindViewById<EditText>(Resource.Id.semen_batch_number)).SetTextColor(global::Android.Graphics.Color.Red);
                });
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // The editor action calls this handler directly, so the button's Enabled state is
            // re-checked here as a guard.
            if (!Next.Enabled)
            {
                return; // Workflow processing underway
            }
            DisableInteraction();

            if (ViewModel.IsBatchCodeValid)
            {
                ViewModel.UpdateEvent();
                var nextActivityType = typeof(MatingEventSummaryActivity);

                var isEditing = false;

                // Editing always goes to the summary. Otherwise the choice depends on
                // HasCowsToMate: true opens SelectCowsToMateActivity and false opens
                // MatingChooseAnimalActivity.
                if (IsEdit)
                {
                    isEditing = true;
                }
                else if (ViewModel.HasCowsToMate)
                {
                    nextActivityType = typeof(SelectCowsToMateActivity);
                }
                else
                {
                    nextActivityType = typeof(MatingChooseAnimalActivity);
                }

                var nextActivity = new Intent(this, nextActivityType);

                if (isEditing)
                {
                    // ClearTop closes the screens above a summary that is already in the task
                    // instead of stacking another copy.
                    nextActivity.AddFlags(ActivityFlags.ClearTop);
                }

                StartActivity(nextActivity);
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    // EnableInteraction is the dialog's last callback, since interaction was
                    // disabled above.
                    InvalidBatchCodeDialog.Show();
                });
            }
        }

        public override void ShowKeyboard(global::Android.Views.View pView)
        {
            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }

        /// <summary>
        /// Left empty, which replaces the base class's input-state handling.
        /// </summary>
        protected override void SetInputState()
        {
            // This activity doesn't use find an animal helper
        }

        /// <summary>
        /// Each access builds a new dialog from the view model's dialog content.
        /// </summary>
        public AlertDialog InvalidBatchCodeDialog => DialogContentHelper.Build(ViewModel.InvalidBatchCodeDialog, this, null, null, EnableInteraction);
    }
}
