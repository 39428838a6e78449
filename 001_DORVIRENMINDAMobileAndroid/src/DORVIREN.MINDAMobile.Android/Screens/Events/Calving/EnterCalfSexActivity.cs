/*
 * Lets the user pick the calf's sex from a list during calving entry. Before the list is built,
 * options are filtered by mode: editing drops both the do-not-record and temp-tag options, and a
 * pending event drops only the temp-tag option. A single tap records the choice on the view model
 * and moves straight to the next screen. An interaction guard stops repeated taps from recording
 * or navigating twice.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Calf sex", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingCalfSex)]
	public class EnterCalfSexActivity : CalvingWorkflowStepBaseActivity<CalfSexViewModel>
	{
		protected override string ScreenTitle
		{
			get
			{
				return ScreenTitles.CalfSexTitle;
			}
		}

		public EnterCalfSexActivity()
			: base(Resource.Layout.enter_calf_sex)
		{ }

		protected override void Initialise()
		{
			ForceShowDiscard = true;

			var nextButton = FindViewById<Button>(Resource.Id.NextButton);
			// Hidden because tapping a list row both records the choice and advances, so there is
			// nothing left for Next to do.
			nextButton.Visibility = global::Android.Views.ViewStates.Invisible;

			var sexes = EnumUtil.ToList<CalfSexViewModel.EnterCalfSexOption>();
			// Example: a new, non-pending event keeps all four options, while an edit offers only
			// Heifer and Bull.
			if (IsEdit)
			{
				sexes.Remove(CalfSexViewModel.EnterCalfSexOption.DoNotRecordDetails);
				sexes.Remove(CalfSexViewModel.EnterCalfSexOption.MarkAsTempTag);
			}
			else if (ViewModel.Event.Status == Core.Domain.EventStatus.Pending)
				sexes.Remove(CalfSexViewModel.EnterCalfSexOption.MarkAsTempTag);

			// The adapter holds the filtered list, so row positions follow that list rather than
			// the enum's own order.
			var calvingSexListAdapter = new EnumListAdapter<CalfSexViewModel.EnterCalfSexOption>(this, sexes, Resource.Layout.list_item_animal_sex_option);
			var calvingSexList = FindViewById<ListView>(Resource.Id.CalvingSexList);
			calvingSexList.Adapter = calvingSexListAdapter;
			calvingSexList.ItemClick += ListView_ItemClick;
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (!InteractionEnabled)
				return;
			DisableInteraction();

			// The option is read back through the adapter because, after filtering, a row position
			// no longer matches an enum value.
			var calvingSexListAdapter = (sender as ListView).Adapter as EnumListAdapter<CalfSexViewModel.EnterCalfSexOption>;

			switch (calvingSexListAdapter[e.Position])
			{
				case CalfSexViewModel.EnterCalfSexOption.Heifer:
					ViewModel.MarkAsHeifer();
					break;
				case CalfSexViewModel.EnterCalfSexOption.Bull:
					ViewModel.MarkAsBull();
					break;
				case CalfSexViewModel.EnterCalfSexOption.DoNotRecordDetails:
					ViewModel.MarkAsDoNotRecordDetails();
					break;
				case CalfSexViewModel.EnterCalfSexOption.MarkAsTempTag:
					ViewModel.MarkAsTempTag();
					break;
			}

			// Navigation runs after the view model is updated, whichever option was chosen.
			NavigateToScreen(GetNextScreen(true));
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Runs on every resume, so returning from a later step refreshes the expected calf
			// details.
			UpdateExpectedCalfInfo();
		}

		protected override void SetInputState()
		{
			MakeAlerts();
		}
	}
}
