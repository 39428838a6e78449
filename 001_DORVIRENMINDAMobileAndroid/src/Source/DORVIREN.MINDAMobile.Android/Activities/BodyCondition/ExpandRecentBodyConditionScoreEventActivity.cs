/*
 * Shows a recent body condition score event as a read-only details screen by reusing the event
 * summary activity. Initialise sets a flag before the base setup and then hides the done,
 * add-another and delete buttons and the date row's arrow. Tapping the date does nothing, and
 * tapping the count opens breakdown details only when that feature is on.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentBodyConditionScoreEventActivity : BodyConditionScoreEventSummaryActivity
    {
        protected override string ScreenTitle => "Details";

        protected override void Initialise()
        {
            // Set before base.Initialise so the flag is already in place while the base sets up
            // the screen.
            ForceHideDiscard = true;
            base.Initialise();
            // Runs after the base initialisation so these visibility and colour changes are
            // applied on top of whatever the base set.
            SetupUIForRecentEventSummary();
        }

        public void SetupUIForRecentEventSummary()
        {
            Done.Visibility = ViewStates.Gone;
            AddAnotherButton.Visibility = ViewStates.Gone;
            DeleteButton.Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.event_date).FindViewById(Resource.Id.go_to_next).Visibility = ViewStates.Gone;
            FindViewById(Resource.Id.event_date).SetBackgroundColor(Color.White);

            // Of the two rows touched here, only the score row keeps its arrow visible.
            FindViewById(Resource.Id.event_body_condition_score).FindViewById(Resource.Id.go_to_next).Visibility = ViewStates.Visible;
            FindViewById(Resource.Id.event_body_condition_score).SetBackgroundColor(Color.White);
        }

        /// <summary>
        /// Deliberately empty, so tapping the date row does not run the base handler.
        /// </summary>
        protected override void EventDate_Click(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// With the BreakdownDetails feature off, the tap is ignored; when it is on, details open
        /// with a null argument.
        /// </summary>
        protected override void Count_Click(object sender, EventArgs args)
        {
            if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.BreakdownDetails))
            {
                ShowBreakdownDetails(null);
            }
        }
    }
}
