/*
 * Collects the buyer's participant, region and herd codes for a removal event. Edits flow both
 * ways: TextChanged pushes each box into the view model, and FieldValueChanged writes back any
 * value that differs, with the caret moved to the end. Focus moves forward when Done is pressed on
 * the participant box or once the one-character region code is filled. Backspace on an empty herd
 * box moves focus back to the region box. The Next button's label and enabled state follow
 * EmptyFields and AnyFieldEmpty. Pressing it validates, then offers a skip dialog, reports an
 * error, or updates the event and moves to the NAIT destination or summary screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Buyer details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class RemovalBuyerDetailsActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} RemovalBuyerDetailsActivity";
        /// <summary>
        /// The region code is a single character; reaching this length triggers the move to the
        /// herd box.
        /// </summary>
        private readonly int RegionCodeMaxLength = 1;

        public RemovalBuyerDetailsActivity() : base(Resource.Layout.removal_buyer) { }

        public RemovalBuyerDetailsViewModel ViewModel { get; set; }

        public EditText ParticipantCode { get; private set; }
        public EditText RegionCode { get; private set; }
        public EditText HerdCode { get; private set; }

        protected override string ScreenTitle => ViewModel.Title;

        protected override void Initialise()
        {
            ViewModel.Initialise();

            Next.Click += NextButton_Click;

            ParticipantCode = FindViewById<EditText>(Resource.Id.participant_code);
            RegionCode = FindViewById<EditText>(Resource.Id.region_code);
            HerdCode = FindViewById<EditText>(Resource.Id.herd_code);

            // These handlers are attached before the initial values are written below, so those
            // assignments also pass the same values back into the view model.
            ParticipantCode.TextChanged += (s, e) =>
            {
                ViewModel.ParticipantCode = ParticipantCode.Text;
            };

            RegionCode.TextChanged += (s, e) =>
            {
                ViewModel.RegionCode = RegionCode.Text;
            };

            HerdCode.TextChanged += (s, e) =>
            {
                ViewModel.HerdCode = HerdCode.Text;
            };

            ParticipantCode.Text = ViewModel.ParticipantCode;
            RegionCode.Text = ViewModel.RegionCode;
            HerdCode.Text = ViewModel.HerdCode;

            FocusTextbox(ParticipantCode);
            SetupInputAutofocus();
            UpdateNextButton();

            ViewModel.FieldValueChanged += (s, e) =>
            {
                UpdateNextButton();
                // Each box is written only when it differs, because setting Text raises
                // TextChanged, which writes the view model again. The comparison stops that round
                // trip.
                if (ParticipantCode.Text != ViewModel.ParticipantCode)
                {
                    ParticipantCode.Text = ViewModel.ParticipantCode;
                    ParticipantCode.SetSelection(ParticipantCode.Text.Length);
                }
                if (RegionCode.Text != ViewModel.RegionCode)
                {
                    RegionCode.Text = ViewModel.RegionCode;
                    RegionCode.SetSelection(RegionCode.Text.Length);
                }
                if (HerdCode.Text != ViewModel.HerdCode)
                {
                    HerdCode.Text = ViewModel.HerdCode;
                    HerdCode.SetSelection(HerdCode.Text.Length);
                }
            };
        }

        protected override void OnResume()
        {
            // update local view after potential edit
            ViewModel.Initialise();
            // Assigning the text raises the TextChanged handlers. A one-character region code
            // moves focus to the herd box, so focusing the participant box last leaves focus
            // there.
            ParticipantCode.Text = ViewModel.ParticipantCode;
            RegionCode.Text = ViewModel.RegionCode;
            HerdCode.Text = ViewModel.HerdCode;
            FocusTextbox(ParticipantCode);

            base.OnResume();
        }

        protected override void OnPause()
        {
            // Hides the soft keyboard so it does not stay open over the next screen.
            HideKeyboard(ParticipantCode);

            base.OnPause();
        }

        private void FocusTextbox(EditText textbox)
        {
            textbox.RequestFocus();
            textbox.SetSelection(textbox.Text.Length);
            ShowKeyboard(textbox);
        }

        private void SetupInputAutofocus()
        {
            ParticipantCode.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    FocusTextbox(RegionCode);
                }
            };

            RegionCode.TextChanged += (sender, e) => {
                // For example, typing "3" brings the length to 1, which fires Done on the region
                // box; the EditorAction handler below then focuses the herd box.
                if (RegionCode.Text.Length == RegionCodeMaxLength)
                {
                    RegionCode.OnEditorAction(ImeAction.Done);
                }
            };

            RegionCode.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    FocusTextbox(HerdCode);
                }
            };

            // Handled stays false so the key still gets normal processing. Only key-down events
            // act, so one backspace is not counted twice.
            HerdCode.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = false;
                // Just process down key events
                if (e.Event.Action == KeyEventActions.Up) { return; }

                // For example, with region "3" and an empty herd box, backspace removes "3" and
                // returns focus to the region box.
                if (e.KeyCode == Keycode.Del &&
                    HerdCode.SelectionStart == 0 && string.IsNullOrEmpty(HerdCode.Text))
                {
                    if (RegionCode.Text.Length > 0)
                    {
                        RegionCode.Text = RegionCode.Text.Remove(RegionCode.Text.Length - 1);
                    }

                    FocusTextbox(RegionCode);
                }
            };
        }

        private void UpdateNextButton()
        {
            if (IsEdit)
            {
                FindViewById<Button>(Resource.Id.NextButton).Text = "Done";
            }
            else if (ViewModel.EmptyFields)
            {
                FindViewById<Button>(Resource.Id.NextButton).Text = "Skip";
            }
            else
            {
                FindViewById<Button>(Resource.Id.NextButton).Text = "Next";
            }

            // Enabled when every field is empty (to skip) or none is. For example, a filled
            // participant code with an empty herd code disables it.
            FindViewById<Button>(Resource.Id.NextButton).Enabled = ViewModel.EmptyFields || !ViewModel.AnyFieldEmpty;
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();

            // Validation runs before CanNext and ValidationResult are read below.
            ViewModel.UpdateValidation();

            if (ViewModel.EmptyFields)
            {
                // Confirming the skip goes through GoToNextScreen, which still calls UpdateEvent
                // with the empty fields.
                DialogContentHelper.Build(ViewModel.SkipDialog, this, (a, b) => { GoToNextScreen(); }, null, EnableInteraction).Show();
            }
            else if (!ViewModel.CanNext)
            {

                FocusErroredTextbox();
                DialogContentHelper.Build(ViewModel.DialogContentForError(), this, null, null, EnableInteraction).Show();
            }
            else
            {
                ViewModel.UpdateEvent();

                GoToNextScreen();
            }
        }

        private void FocusErroredTextbox()
        {
            // Results other than the three invalid-field cases leave focus where it is.
            switch (ViewModel.ValidationResult)
            {
                case RemovalValidationResult.ParticipantCodeInvalid:
                    FocusTextbox(ParticipantCode);
                    break;
                case RemovalValidationResult.RegionCodeInvalid:
                    FocusTextbox(RegionCode);
                    break;
                case RemovalValidationResult.HerdCodeInvalid:
                    FocusTextbox(HerdCode);
                    break;
            }
        }

        private void GoToNextScreen()
        {
            ViewModel.UpdateEvent();

            if (IsEdit)
            {
                Finish();
            }
            else
            {
                Intent intent;
                // NAIT-enrolled users go on to the destination step; everyone else goes straight
                // to the summary.
                if (ViewModel.IsNaitEnrolled)
                {
                    intent = new Intent(this, typeof(RemovalNaitDestinationActivity));
                }
                else
                {
                    intent = new Intent(this, typeof(RemovalEventSummaryActivity));
                }
                StartActivity(intent);
            }
        }
    }
}
