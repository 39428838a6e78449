/*
 * Base step screen that records who gave a treatment, for any AnimalEvent type. The view model
 * holds the typed text and decides the label of the Next button. A subclass supplies the view
 * model and the summary screen that follows. Every keystroke copies the text into the view model
 * and refreshes the button label. Next saves the event, then either closes the screen (edit mode)
 * or moves on to the summary.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;

namespace DORVIREN.MINDAMobile.Android.Activities.Health
{
    /// <summary>The step that records who gave a treatment (optional: Skip when left empty).</summary>
    public abstract class AbstractEventGivenByActivity<T> : WorkflowStepBaseActivity where T : AnimalEvent, new()
    {
        private readonly AbstractEventGivenByViewModel<T> _viewModel;

        protected AbstractEventGivenByActivity(AbstractEventGivenByViewModel<T> viewModel) : base(Resource.Layout.EventGivenBy)
        {
            _viewModel = viewModel;
        }

        /// <summary>The screen after this one: the event's summary.</summary>
        public abstract Type SummaryNextScreenType();

        protected override string ScreenTitle => _viewModel.Title;

        private EditText GivenBy => FindViewById<EditText>(Resource.Id.given_by_text);

        protected override void Initialise()
        {
            base.Initialise();

            // IsEdit is passed in before ReloadData, so the reload runs with the screen's edit
            // mode already known.
            _viewModel.IsEdit = IsEdit;
            _viewModel.ReloadData();

            Done.Visibility = ViewStates.Gone;
            // Caps the field at the view model's maximum length, so longer input is cut off as it
            // is typed.
            GivenBy.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(_viewModel.MaximumGivenByInputLength) });
            GivenBy.Text = _viewModel.GivenBy;
            GivenBy.TextChanged += (s, e) =>
            {
                _viewModel.GivenBy = GivenBy.Text;
                // The label is refreshed on every change, so it follows the text as it switches
                // between empty and filled.
                Next.Text = _viewModel.RightButtonText();
            };
            Next.Text = _viewModel.RightButtonText();
            Next.Click += Next_Click;
        }

        private void Next_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            // Disabling interaction before saving stops a second tap from saving the event twice
            // or starting two screens.
            DisableInteraction();
            HideKeyboard(GivenBy);
            _viewModel.UpdateEvent();

            if (IsEdit)
            {
                Finish();
            }
            else
            {
                StartActivity(new Intent(this, SummaryNextScreenType()));
            }
        }
    }
}
