/*
 * Shows a read-only view of a recent liveweight event by reusing the summary screen. It turns off
 * discard before the summary's own setup runs. It then hides the Done, add-another and delete
 * buttons and the edit pointers on the date and animal rows. Finally it overrides the row taps so
 * they do nothing.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details"
        , ConfigurationChanges = ConfigChanges.Orientation
        , ScreenOrientation = ScreenOrientation.Portrait)]
    public class ExpandRecentLiveweightEventActivity: LiveweightEventSummaryActivity
    {
        protected override string ScreenTitle
        {
            get { return "Details"; }
        }

        protected override void Initialise()
        {
            // Set before base.Initialise() so the flag is already in place when the summary's
            // setup runs.
            ForceHideDiscard = true;
            base.Initialise();
            // Must run after base.Initialise(), because that is where AddAnotherButton and
            // DeleteButton are looked up; before then both are null.
            SetupUIForRecentEventSummary();
        }

        public void SetupUIForRecentEventSummary()
        {
            Done.Visibility = ViewStates.Gone;
            AddAnotherButton.Visibility = ViewStates.Gone;
            DeleteButton.Visibility = ViewStates.Gone;

            // The pointer is hidden and the background made plain white, so the date and animal
            // rows no longer show the edit affordance that the summary gives them.
            var eventDateRow = FindViewById(Resource.Id.summaryDate);
            eventDateRow.FindViewById(Resource.Id.editPointer).Visibility = ViewStates.Gone;
            eventDateRow.SetBackgroundColor(global::Android.Graphics.Color.White);

            var animalRow = FindViewById(Resource.Id.summaryAnimal);
            animalRow.FindViewById(Resource.Id.editPointer).Visibility = ViewStates.Gone;
            animalRow.SetBackgroundColor(global::Android.Graphics.Color.White);
        }

        /// <summary>
        /// The summary's Initialise still attaches this handler to the date row, so overriding it
        /// with an empty body is what makes a tap do nothing.
        /// </summary>
        protected override void EventDate_Click(object sender, EventArgs args)
        {
            // No-op
        }

        protected override void Count_Click(object sender, EventArgs args)
        {
            // No-op
        }
    }
}
