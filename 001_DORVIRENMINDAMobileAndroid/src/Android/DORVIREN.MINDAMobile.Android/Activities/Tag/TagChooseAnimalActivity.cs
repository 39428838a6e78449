/*
 * Lets the user pick an animal to tag, extending the single-animal search screen with a list of
 * recent tag events. When the birth-id autofill setting is on, SetDefaults passes a two-digit year
 * prefix to the view model. After a choice is made, edit mode closes the screen; otherwise the
 * screen moves on to TagNewTagActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Android.Adapters;
using System.Linq;
using Android.Runtime;
using Android.Views;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label="Animal", ConfigurationChanges=ConfigChanges.Orientation, ScreenOrientation=ScreenOrientation.Portrait, WindowSoftInputMode=SoftInput.AdjustResize)]
	public class TagChooseAnimalActivity : ChooseSingleAnimalActivity
	{
		public TagRecentEventsViewModel RecentEventsViewModel { get; set; }

		public TagChooseAnimalActivity() : base(Resource.Layout.Tag_SelectAnimal_Search) { }

		protected override Tab ApsTab { get { return Tab.Summary; } }

        public override string LookupTrackingLabel { get { return "Tag animal"; } }

        protected override void Initialise()
		{
			// This is set before the base initialisation, so the value is already in place while
			// that runs.
			ForceShowDiscard = true;

			base.Initialise();

			RecentEventsViewModel.LoadRecentEvents();

			var recentsList = FindViewById<ListView>(Resource.Id.TagSelectAnimal_RecentEventsList);
			recentsList.Adapter = new RecentTagListAdapter(this, RecentEventsViewModel.RecentEvents);

			if (!RecentEventsViewModel.RecentEvents.Any())
			{
				// The label is made visible only when there are no recent events.
				FindViewById(Resource.Id.recentEventsLabel).Visibility = ViewStates.Visible;  
			}
		}

		protected override void SetDefaults()
		{
			var prefix = "";

			if (Settings.AutofillBirthIdPrefix)
            {
                //Get range 2 years apart.     
                var year = System.DateTime.Now.Year;
                // The prefix is the last two digits of the year two before the current one. For
                // example, a year ending in 05 gives 3, padded to "03", and a year ending in 01
                // gives 99.
                year -=2;    

                var lastTwoDigits = year % 100;
                prefix = lastTwoDigits.ToString("D2");    //pad with zeros
            }
            // When autofill is off, an empty prefix is passed.
            ViewModel.SetDefaults(true, userEdited, prefix);
		}

		protected override void GoToNextScreen()
		{
			base.GoToNextScreen();

			if (this.IsEdit)
			{
				// In edit mode the screen just closes, which returns to the screen that opened it.
				this.Finish();
				return;
			}

			// The new-tag screen is started without finishing this one, so this screen stays on
			// the back stack.
			var intent = new Intent(this, typeof(TagNewTagActivity));

			this.StartActivity(intent);
		}

		protected override List<FindCowResult> PrioritisedErrorResults
		{
			// BirthIdInUse is appended after every entry of the base list, so it comes last in the
			// order.
			get { return base.PrioritisedErrorResults.Concat(new List<FindCowResult>() { FindCowResult.BirthIdInUse }).ToList(); }
		}
	}
}
