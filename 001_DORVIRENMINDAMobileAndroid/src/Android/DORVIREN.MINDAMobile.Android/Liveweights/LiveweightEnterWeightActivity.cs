/*
 * Collects the weight for the current liveweight event. The edit box and view model are synced by
 * hand. Text changes set ViewModel.Weight, and the view model's WeightChanged event triggers
 * validation. Next is enabled only when interaction is enabled and CanNext holds. On Next,
 * validation runs again; a weight with an invalid format gets a dialog. Otherwise the event is
 * updated, either in the holding pen or as a new batch event, and the screen finishes back to the
 * one that opened it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Text;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Weight"
        , ConfigurationChanges = ConfigChanges.Orientation
        , ScreenOrientation = ScreenOrientation.Portrait
        , WindowSoftInputMode = SoftInput.AdjustResize)]
    public class LiveweightEnterWeightActivity : WorkflowStepBaseActivity
    {
        public LiveweightWeightViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        readonly string TAG = $"{MobileAppConstants.TAG} EnterWeightActivity";

        public LiveweightEnterWeightActivity() : base(Resource.Layout.layout_liveweight_enter_weight) { }

        protected override void OnPause()
        {
            // Hides keyboard when leaving
            HideKeyboard(FindViewById(Resource.Id.enterWeight), HideSoftInputFlags.NotAlways);
            base.OnPause();
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;

            ViewModel.Initialise();
            ViewModel.WeightChanged += (s, e) => TriggerValidation();

            // Editing an existing or holding-pen event ends here, so the button reads Done; a new
            // batch continues, so it reads Next.
            Next.Text = IsEdit || IsEditingHoldingPenEvent ? "Done" : "Next";
            Next.Click += NextButton_Click;

            // The text is filled in before TextChanged is attached, so the initial value is not
            // pushed back into the view model.
            FindViewById<EditText>(Resource.Id.enterWeight).Text = ViewModel.Weight;
            FindViewById<EditText>(Resource.Id.enterWeight).TextChanged += Weight_TextChanged;
            // Puts the cursor after the prefilled value; for "412", for example, at position 3.
            FindViewById<EditText>(Resource.Id.enterWeight).SetSelection(ViewModel.Weight.Length);

            // Shows the previous weight when one exists. Otherwise it hides the label and value
            // and shows the view model's no-liveweight message instead.
            if (ViewModel.HasLastLiveweight)
            {
                FindViewById<TextView>(Resource.Id.enterWeightLastWeight).Text = ViewModel.PreviousWeight;
                FindViewById<TextView>(Resource.Id.enterWeightNoPrevWeight).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.enterWeightLastWeightLabel).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.enterWeightLastWeight).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.enterWeightNoPrevWeight).Text = ViewModel.NoLiveweightMessage;
            }

            FindViewById<EditText>(Resource.Id.enterWeight).EditorAction += (sender, e) =>
            {
                // Check if done or next is clicked
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                    if (ViewModel.CanNext) Next.PerformClick();
            };

            FindViewById(Resource.Id.enterWeight).RequestFocus();

            // Runs once at the end of setup so Next starts with the right enabled state for the
            // prefilled weight.
            TriggerValidation();
        }

        void TriggerValidation()
        {
            ViewModel.UpdateValidation();
            UpdateNextButton();
        }

        void UpdateNextButton()
        {
            // Both conditions are needed. EnableInteractionInternal calls this again, so Next
            // stays off after interaction returns if the weight is still not acceptable.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }

        void Weight_TextChanged(object sender, TextChangedEventArgs e)
        {
            var weight = FindViewById<EditText>(Resource.Id.enterWeight).Text;
            // Assigns only on a real change, since setting Weight can raise WeightChanged and so
            // run validation again.
            if (ViewModel.Weight != weight)
                ViewModel.Weight = weight;
        }

        void NextButton_Click(object? sender, EventArgs e)
        {
            // Prevent this being triggered when clicking back button
            DisableInteraction();

            // Validates again right before acting, so the decision uses the latest text even if no
            // change event fired.
            TriggerValidation();
            if (!ViewModel.CanNext)
                return;

            // A weight with an invalid format can still pass CanNext; it gets a dialog, and the
            // dialog's final callback re-enables interaction, so nothing is saved.
            if (ViewModel.ValidationResult == WeightValidationResult.InvalidFormat)
            {
                DialogContentHelper.Build(ViewModel.InvalidWeightDialog, this, (EventHandler<global::Android.Content.DialogClickEventArgs>?)null, (EventHandler<global::Android.Content.DialogClickEventArgs>?)null, EnableInteraction).Show();
            }
            else
            {
                // A holding-pen edit is updated in place. Otherwise the event is updated and then
                // added to the batch, in that order.
                if (ViewModel.IsEditingHoldingPen)
                {
                    ViewModel.UpdateEditFromHoldingPen();
                }
                else
                {
                    ViewModel.UpdateEvent();
                    ViewModel.AddEventToBatch();
                }
                // Returns to the screen that opened this one; the animal chooser, for example,
                // redraws its recent list on resume.
                Finish();
            }
        }

        protected override void EnableInteractionInternal()
        {
            // Recomputes Next after the base has re-enabled interaction, because UpdateNextButton
            // also depends on InteractionEnabled.
            base.EnableInteractionInternal();
            UpdateNextButton();
        }
    }
}
