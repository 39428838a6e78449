/*
 * Collects a calf birth ID as three fields, a prefix, a year code and a sequence number, and lets
 * focus move through them as the user types. Reaching the expected length in one field moves focus
 * on, and pressing delete in an empty field steps back into the previous one. The Next button and
 * the keyboard's Done or Next action on the sequence field both lead to GoToNextScreen. It checks
 * for empty fields, copies the values into the view model and asks it whether the ID is valid and
 * whether it is a duplicate. Interaction is disabled on submit and is enabled again when either
 * dialog is dismissed, and the duplicate dialog's button retries the submit with duplicates
 * ignored.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;
using Trace = System.Diagnostics.Trace;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Calf ID", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [NavigationScreen(EventScreen.CalvingCalfBirthId)]
    public class EnterCalfIDActivity : CalvingWorkflowStepBaseActivity<CalfIdViewModel>
    {
        /// <summary>
        /// Each of these properties calls FindViewById on every access rather than caching the
        /// view.
        /// </summary>
        private EditText BirthIdPrefix => FindViewById<EditText>(Resource.Id.prefixtext);
        private EditText BirthIdYear => FindViewById<EditText>(Resource.Id.yeartext);
        private EditText BirthIdSequence => FindViewById<EditText>(Resource.Id.sequencetext);

        protected override string ScreenTitle
        {
            get
            {
                return "Calf ID";
            }
        }

        public EnterCalfIDActivity()
            : base(Resource.Layout.EnterCalfID)
        {
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            ViewModel.Initialise();
            // The prefix field gets two TextChanged handlers: this one recolours the text, and the
            // one added in SetupBirthIdInputAutofocus moves focus.
            BirthIdPrefix.TextChanged += BirthIDPrefix_TextChanged;
            Next.Click += NextButton_Click;

            SetupBirthIdInputAutofocus();
            
            BirthIdSequence.EditorAction += (sender, e) =>
            {
                // Either IME action on the last field submits, just like tapping Next.
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || e.ActionId == global::Android.Views.InputMethods.ImeAction.Next)
                    NextButton_Click(sender, e);
            };
            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }

        private void SetupBirthIdInputAutofocus()
        {
            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                // When the fourth character is typed this fires a Done action, and the
                // EditorAction handler below turns that into focus on the year field. For example,
                // typing "ABCD" moves the caret to the year field.
                if (BirthIdPrefix.Text.Length == 4) BirthIdPrefix.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
            };

            BirthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done) BirthIdYear.RequestFocus();
            };

            BirthIdYear.TextChanged += (sender, e) =>
            {
                // The year field advances to the sequence field the same way once it holds two
                // characters.
                if (BirthIdYear.Text.Length == 2) BirthIdYear.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
            };

            BirthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done) BirthIdSequence.RequestFocus();
            };

            // Handled stays false so the key is still processed normally. Only key-down events are
            // acted on, which keeps one press from being handled twice.
            BirthIdYear.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                // Delete on an empty year field removes the prefix's last character and puts the
                // caret at the end of the prefix. For example, prefix "ABCD" becomes "ABC" with
                // focus back on the prefix.
                if (e.KeyCode == Keycode.Del &&
                    BirthIdYear.SelectionStart == 0 &&
                    string.IsNullOrEmpty(BirthIdYear.Text)
                    )
                {
                    if (BirthIdPrefix.Text.Length > 0)
                        BirthIdPrefix.Text = BirthIdPrefix.Text.Remove(BirthIdPrefix.Text.Length - 1);

                    BirthIdPrefix.RequestFocus();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                }
            };

            // This mirrors the year handler: delete in an empty sequence field trims the year and
            // moves focus back to it.
            BirthIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del &&
                    BirthIdSequence.SelectionStart == 0 &&
                    string.IsNullOrEmpty(BirthIdSequence.Text)
                    )
                {
                    if (BirthIdYear.Text.Length > 0)
                        BirthIdYear.Text = BirthIdYear.Text.Remove(BirthIdYear.Text.Length - 1);

                    BirthIdYear.RequestFocus();
                    BirthIdYear.SetSelection(BirthIdYear.Text.Length);
                }
            };
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            GoToNextScreen(false);
        }

        private void GoToNextScreen(bool ignoreDuplicates)
        {
            // If any field is empty the view model is left untouched. Dismissing the invalid-ID
            // dialog enables interaction again.
            if (string.IsNullOrEmpty(BirthIdPrefix.Text) || string.IsNullOrEmpty(BirthIdYear.Text) || string.IsNullOrEmpty(BirthIdSequence.Text))
            {
                InvalidCalfIdDialog.Show();
                return;
            }

            ViewModel.BirthIdPrefix = BirthIdPrefix.Text.ToUpper();
            // Convert.ToInt32 throws a FormatException if the year or sequence text is not an
            // integer.
            ViewModel.BirthIdYear = Convert.ToInt32(BirthIdYear.Text);
            ViewModel.BirthIdSequence = Convert.ToInt32(BirthIdSequence.Text);

            if (ViewModel.IsBirthIDValid)
            {
                // Duplicates only stop the first attempt. The duplicate dialog's button calls back
                // in with ignoreDuplicates set to true, so an ID the user has confirmed is saved
                // anyway.
                if (ViewModel.IsDuplicateCalfID && !ignoreDuplicates)
                {
                    DuplicateCalfIdDialog.Show();
                    return;
                }

                ViewModel.Update();
                NavigateToScreen(GetNextScreen(true));
            }
            else
            {
                InvalidCalfIdDialog.Show();
            }
        }

        private void BirthIDPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The colour is only a hint and does not block submission; validity is decided later
            // by IsBirthIDValid.
            if (!DomainHelper.BirthIDPrefixRegex.IsMatch(BirthIdPrefix.Text.ToUpper()))
            {
                BirthIdPrefix.SetTextColor(Resources.GetColor(Resource.Color.red_accent));
            }
            else
            {
                BirthIdPrefix.SetTextColor(Resources.GetColor(Resource.Color.grey_text));
            }
        }

        protected override void SetInputState()
        {
            // A new event defaults the prefix to the current herd's name and the year to the code
            // for the current calendar year.
            if (String.IsNullOrEmpty(ViewModel.Event.Data.BirthIdPrefix))
                BirthIdPrefix.Text = ViewModel.CurrentHerd.Name;
            else
                BirthIdPrefix.Text = ViewModel.Event.Data.BirthIdPrefix;

            if (!(ViewModel.Event.Data.BirthIdYear.HasValue))
                BirthIdYear.Text = Core.Domain.DomainHelper.GetYearCode(DateTime.Now.Year);
            else
                BirthIdYear.Text = Core.Domain.DomainHelper.GetYearCode(ViewModel.Event.Data.BirthIdYear.Value);

            // The sequence is read from the view model rather than from the event data, and the
            // field is left as it is when there is no value.
            if (ViewModel.BirthIdSequence.HasValue)
                BirthIdSequence.Text = (ViewModel.BirthIdSequence.ToString());
        }

        protected override void OnPause()
        {
            HideKeyboard(CurrentFocus);
            base.OnPause();
        }

        protected override void OnResume()
        {
            // The soft input mode is set before base.OnResume. Focus then goes to the sequence
            // field with the caret at the end, so typing continues there.
            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            base.OnResume();
            BirthIdSequence.RequestFocus();
            BirthIdSequence.SetSelection(BirthIdSequence.Text.Length);
        }

        /// <summary>
        /// Being expression-bodied, this property builds a new dialog on each access. Its button
        /// handler resubmits while ignoring duplicates.
        /// </summary>
        public AlertDialog DuplicateCalfIdDialog => DialogContentHelper.Build(ViewModel.DuplicateCalfIdDialog,
           this, new EventHandler<DialogClickEventArgs>((o, e) =>
           {
               GoToNextScreen(true);
           }),
           onDismiss: () => EnableInteraction());

        /// <summary>
        /// This dialog has no click handler, so its only effect is to enable interaction again when
        /// it is dismissed.
        /// </summary>
        public AlertDialog InvalidCalfIdDialog => DialogContentHelper.Build(ViewModel.InvalidCalfIdDialog,
            this,
            onDismiss: () => EnableInteraction());
    }
}
