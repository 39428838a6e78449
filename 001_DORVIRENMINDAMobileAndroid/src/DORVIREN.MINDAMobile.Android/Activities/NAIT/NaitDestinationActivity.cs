/*
 * Base step screen that picks a NAIT location number for an event. The number can be typed in and
 * validated, or picked from a list of sections. A subclass supplies the view model through
 * ViewModelRedirect and the next screen through NextActivityType. Typed text flows into the view
 * model's NaitNumber. The view model's NaitNumberValueChanged event triggers validation, which
 * updates the message and the Next button. Both the Next path and the list path call UpdateEvent
 * before GoToNextScreen. The Next path first checks CanNext; a list pick sets the number and moves
 * on directly.
 */
using System;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The NAIT location step of an event (where the animals are, or where they go): a NAIT number typed in and
    /// checked, or one picked from the herd's own location and its favourites.
    /// </summary>
    public abstract class NaitDestinationActivity<T> : WorkflowStepBaseActivity where T : AnimalEvent, new()
    {
        protected readonly string TAG;

        /// <summary>
        /// Kept as a field so the item-click handler can look up the item at the tapped position.
        /// </summary>
        private NaitDestinationsAdapter<NaitLocation> _destinationsAdapter;

        protected NaitDestinationActivity(string tag) : base(Resource.Layout.NAITLocationFragment)
        {
            // Prefixes the app-wide tag to the subclass's name, for example "<app tag>
            // NaitCurrentLocationActivity".
            TAG = $"{MobileAppConstants.TAG} {tag}";
        }

        protected abstract NaitDestinationViewModel<T> ViewModelRedirect { get; }

        protected abstract Type NextActivityType { get; }

        protected override string ScreenTitle => ViewModelRedirect.Title;

        private EditText NaitNumber => FindViewById<EditText>(Resource.Id.NAITLocationEditText);

        protected override void Initialise()
        {
            base.Initialise();

            ViewModelRedirect.Initialise();

            if (IsEdit)
            {
                // In edit mode the button returns to the summary, so it reads Done instead of the
                // default text.
                Next.Text = "Done";
            }

            NaitNumber.Text = ViewModelRedirect.NaitNumber;
            NaitNumber.TextChanged += (s, e) => ViewModelRedirect.NaitNumber = NaitNumber.Text;
            NaitNumber.EditorAction += (s, e) =>
            {
                // The keyboard's Done or Next key acts like tapping Next, but only while the
                // current number is valid.
                if ((e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next) && ViewModelRedirect.CanNext)
                {
                    Next.PerformClick();
                }
            };
            ViewModelRedirect.NaitNumberValueChanged += (s, e) => TriggerValidation();
            Next.Click += NextButton_Click;

            var destinations = FindViewById<ListView>(Resource.Id.listview);
            // The adapter is given a lambda, so it reads ViewModelRedirect.Sections when it asks
            // for items rather than taking a fixed copy.
            destinations.Adapter = _destinationsAdapter = new NaitDestinationsAdapter<NaitLocation>(this, () => ViewModelRedirect.Sections);
            destinations.ItemClick += (s, e) =>
            {
                // Only entries that are NaitLocation objects can be selected; taps on any other
                // kind of entry are ignored.
                if (_destinationsAdapter[e.Position] is NaitLocation location)
                {
                    SelectItem(location);
                }
            };

            TriggerValidation();
        }

        /// <summary>
        /// Re-enabling interaction would otherwise leave Next in its old state; this re-applies
        /// CanNext, so an invalid number stays blocked.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            UpdateNextButton();
        }

        private void TriggerValidation()
        {
            ViewModelRedirect.UpdateValidation();
            FindViewById<TextView>(Resource.Id.ValidationTextView).Text = ViewModelRedirect.ValidationMessage;
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // Both conditions must hold, for example a valid number while a screen change is in
            // progress still leaves Next disabled.
            Next.Enabled = InteractionEnabled && ViewModelRedirect.CanNext;
        }

        private void SelectItem(NaitLocation location)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            // The picked location replaces whatever number was typed. This path calls UpdateEvent
            // without running TriggerValidation.
            ViewModelRedirect.NaitNumber = location.NaitLocationNumber.ToString();
            ViewModelRedirect.UpdateEvent();
            GoToNextScreen();
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            // Validation runs again at tap time, so a stale enabled state cannot push an invalid
            // number through.
            TriggerValidation();

            if (!ViewModelRedirect.CanNext)
            {
                // Interaction is handed back so the user can correct the number and try again.
                EnableInteraction();
                return;
            }

            ViewModelRedirect.UpdateEvent();
            GoToNextScreen();
        }

        /// <summary>Back to the summary when editing, else on to the next step.</summary>
        protected virtual void GoToNextScreen()
        {
            if (IsEdit)
            {
                Finish();
                return;
            }

            StartActivity(new Intent(this, NextActivityType));
        }
    }
}
