/*
 * Screen where a herd audit is named and described; in a new audit it leads to choosing the
 * animals. OnResume reloads the audit and copies its name and description into the fields with
 * _ignoreTextChangedTrigger set, so the copy is not sent back to the view model. After that, user
 * edits go to the view model and refresh the character counter and buttons. Next, Select group and
 * Whole herd all go through SelectButton_Click, which checks the name and creates or updates the
 * audit. It then closes the screen when editing, or opens the chosen screen. In a new audit, Back
 * can offer to delete the audit after confirmation.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities.AddEvent;
using DORVIREN.MINDAMobile.Android.Activities.HerdAudit;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Name", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditNameActivity : WorkflowStepBaseActivity
    {
        private AlertDialog _dialog;
        /// <summary>
        /// While true, the TextChanged handlers ignore changes made by code so they are not written
        /// back to the view model.
        /// </summary>
        private bool _ignoreTextChangedTrigger;

        // Track if we returned from lookup
        private bool _backFromLookup;
        /// <summary>
        /// Set elsewhere when the name field had focus; OnResume reads it and then clears it.
        /// </summary>
        private bool _nameHadFocus;

        protected override string ScreenTitle => "Name";
        protected override bool ShowAnimalHeader => false;

        private string NextTitle => IsEdit ? "Done" : "Next";

        protected EditText HerdAuditName { get { return FindViewById<EditText>(Resource.Id.herdAuditName_editText); } }
        protected EditText HerdAuditDescription { get { return FindViewById<EditText>(Resource.Id.herdAuditDescription_editText); } }
        protected Button SelectGroupButton { get { return FindViewById<Button>(Resource.Id.herdAuditSelectGroup); } }
        protected Button SelectWholeHerdButton { get { return FindViewById<Button>(Resource.Id.herdAuditSelectWholeHerd); } }
        protected TextView OrTextView { get { return FindViewById<TextView>(Resource.Id.herdAssetOrText); } }
        public TextView CharCounter { get { return FindViewById<TextView>(Resource.Id.animalHeaderCharCounter); } }
        public HerdAuditNameViewModel ViewModel { get; set; }

        public HerdAuditNameActivity() : base(Resource.Layout.Screen_HerdAudit_Name) { }

        private void SetButtonUI()
        {
            // Next is Invisible rather than Gone, so it keeps its layout space. Group and
            // whole-herd selection also need the audit to have no animals added yet.
            Next.Visibility = ViewModel.CanNext || IsEdit ? ViewStates.Visible : ViewStates.Invisible;
            Next.Enabled = ViewModel.IsValidAudit;
            SelectGroupButton.Enabled = !ViewModel.IsAnimalAdded && ViewModel.IsValidAudit;
            SelectWholeHerdButton.Enabled = !ViewModel.IsAnimalAdded && ViewModel.IsValidAudit;
            OrTextView.Enabled = !ViewModel.IsAnimalAdded;
        }

        protected override void Initialise()
        {
            // The discard option is hidden when editing or when the view model does not ask for
            // it; OnResume sets this again after base.OnResume.
            if (!ViewModel.ShouldShowReturnHomeDiscard || IsEdit)
            {
                ForceHideDiscard = true;
            }

            Done.Visibility = ViewStates.Gone;
            Next.Visibility = ViewStates.Visible;

            // Handlers are attached once here rather than in OnResume, so OnPause has nothing to
            // detach.
            Next.Click += Next_Click;
            SelectGroupButton.Click += SelectGroupButton_Click;
            SelectWholeHerdButton.Click += SelectWholeHerdButton_Click;

            HerdAuditName.TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                if (!_ignoreTextChangedTrigger)
                {
                    ViewModel.HerdAuditNameDisplay = HerdAuditName.Text;
                    UpdateCharCounter();
                    SetButtonUI();
                }

            };

            HerdAuditDescription.TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                if (!_ignoreTextChangedTrigger)
                {
                    ViewModel.HerdAuditDescriptionDisplay = HerdAuditDescription.Text;
                    Next.Enabled = ViewModel.IsValidAudit;
                }
            };

            HerdAuditDescription.EditorAction += (sender, e) =>
            {
                // Pressing the keyboard's Done key in the description acts like Next.
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    Next_Click(sender, EventArgs.Empty);
                }
            };

            // The length filters cap input at the view model's maximum name and description
            // lengths.
            HerdAuditName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ViewModel.MaxNameLength) });
            HerdAuditDescription.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ViewModel.MaxDescriptionLength) });
            UpdateCharCounter();
        }

        private void HideSelectSection()
        {
            SelectGroupButton.Visibility = ViewStates.Invisible;
            SelectWholeHerdButton.Visibility = ViewStates.Invisible;
            OrTextView.Visibility = ViewStates.Invisible;
        }

        protected override void OnResume()
        {
            // Suppresses the TextChanged handlers while LoadHerdAudit's values are written into
            // the fields.
            _ignoreTextChangedTrigger = true;

            ViewModel.LoadHerdAudit();

            if (IsEdit)
            {
                Back.Text = "Back";
                Next.Text = "Done";
                // When editing, Next becomes Done and the group and whole-herd choices are hidden.
                HideSelectSection();
            }
            else
            {
                Back.Text = ViewModel.BackButtonText;
            }

            UpdateNameAndDescription();
            _ignoreTextChangedTrigger = false;
            // Called after the flag is cleared, because the suppressed handlers skipped their
            // SetButtonUI call.
            SetButtonUI();

            if (_backFromLookup)
            {
                // Name focus and the keyboard are restored only after returning from a lookup with
                // a text box or the name previously focused.
                if (TextBoxHasFocus || _nameHadFocus)
                {
                    HerdAuditName.SetSelection(HerdAuditName.Text.Length);
                    HerdAuditName.RequestFocus();
                    ShowKeyboard(HerdAuditName, 200);
                }
            }

            _backFromLookup = false;
            _nameHadFocus = false;
            UpdateCharCounter();

            base.OnResume();

            // Set after base.OnResume: a new audit that may offer the return-home discard is
            // marked as saved and shows the option; every other case hides it.
            if (ViewModel.ShouldShowReturnHomeDiscard && !IsEdit)
            {
                IsSavedActivity = true;
                ForceHideDiscard = false;
            }
            else
            {
                ForceHideDiscard = true;
            }
        }

        private void UpdateNameAndDescription()
        {
            HerdAuditName.Text = ViewModel.HerdAuditNameDisplay;
            HerdAuditDescription.Text = ViewModel.HerdAuditDescriptionDisplay;
        }

        private void UpdateCharCounter()
        {
            CharCounter.Visibility = ViewStates.Visible;
            CharCounter.Text = ViewModel.CharCounterDisplay;
        }

        protected void GoHome()
        {
            ClearToHome();
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            Next.Enabled = ViewModel.IsValidAudit;
        }

        private void Next_Click(object sender, EventArgs args)
        {
            // Next always targets the animals screen and passes isNext so CreateOrUpdateHerdAudit
            // gets its second argument.
            SelectButton_Click(typeof(HerdAuditAnimalsActivity), true);
        }

        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            // The keyboard is hidden before any dialog opens or the screen closes.
            if (CurrentFocus != null)
            {
                HideKeyboard(CurrentFocus);
            }

            // Only a new audit can offer the discard. Confirming logs the choice, deletes the
            // audit, and then runs the base Back behaviour.
            if (!IsEdit && ViewModel.ShowDiscardDialog)
            {
                _dialog = DialogContentHelper.Build(ViewModel.DiscardDialog, this,
                    (s, e) =>
                    {
                        ViewModel.LogUserConfirmedDelete();
                        ViewModel.DeleteHerdAudit();
                        base.BackButton_Click(sender, args);
                    }, null, () =>
                    {
                        EnableInteraction();
                    });
                _dialog.Show();
            }
            else
            {
                Finish();
            }
        }

        private void SelectWholeHerdButton_Click(object sender, EventArgs args)
        {
            SelectButton_Click(typeof(HerdAuditAnimalsActivity));
            // The flag is set after SelectButton_Click returns, so CreateOrUpdateHerdAudit during
            // this click sees its earlier value.
            ViewModel.HasSelectedWholeHerd = true;
        }

        private void SelectGroupButton_Click(object sender, EventArgs args)
        {
            SelectButton_Click(typeof(HerdSelectGroupActivity));
        }

        private void SelectButton_Click(Type type, bool isNext = false)
        {
            // The keyboard is hidden before the interaction check, so even an ignored tap
            // dismisses it.
            if (CurrentFocus != null)
            {
                HideKeyboard(CurrentFocus);
            }

            if (!InteractionEnabled) return;

            // For an invalid audit nothing happens and interaction stays enabled.
            if (ViewModel.IsValidAudit)
            {
                DisableInteraction();
                var result = ViewModel.CheckName();
                switch (result)
                {
                    case HerdAuditNameViewModel.HerdAuditNameResult.Valid:
                        if (!IsEdit)
                        {
                            // The cached group selection is cleared only for a new audit.
                            ViewModel.ClearSelectedGroupCache();
                        }
                        // The first argument is true when the target is the animals screen. The
                        // second is false only for Next with a group already selected. For
                        // example, Whole herd gives (true, true), Select group gives (false,
                        // true), and Next after a group was chosen gives (true, false).
                        ViewModel.CreateOrUpdateHerdAudit(type == typeof(HerdAuditAnimalsActivity),
                            ViewModel.HasSelectedGroup && isNext ? false : true);

                        // When editing, the change is logged for analytics and the screen closes
                        // without opening the target.
                        if (IsEdit)
                        {
                            ViewModel.EditAnalytics();
                            Finish();
                            return;
                        }
                        ViewModel.SelectHerdGroupForAuditAnalytics();

                        var intent = new Intent(this, type);
                        StartActivity(intent);
                        break;
                    default:
                        // Any other name-check result shows that result's dialog, and closing it
                        // re-enables interaction.
                        _dialog = DialogContentHelper.Build(ViewModel.GetDialogForResult(result), this, null, null, () =>
                        {
                            EnableInteraction();
                        });
                        _dialog.Show();
                        break;
                }
            }
        }

        /// <summary>
        /// Dismisses and forgets the last dialog this screen built; calling it again does nothing.
        /// </summary>
        protected void CloseDialog()
        {
            if (_dialog != null)
            {
                _dialog.Dismiss();
                _dialog = null;
            }
        }
    }
}
