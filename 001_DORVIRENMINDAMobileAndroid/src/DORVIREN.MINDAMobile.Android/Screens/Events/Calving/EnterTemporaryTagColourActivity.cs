/*
 * Lets the user choose a temporary tag colour for a calf. The list shows every TemporaryTagColor
 * value, and the colours the view model reports as used are passed to the adapter with it. A tap
 * records the colour, then closes the screen in edit mode or moves to the next step otherwise.
 * SetInputState is empty, so no earlier choice is shown as selected.
 */
using Android.App;
using Android.Content.PM;
using Android.Util;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Tag colour", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingTempTagColour)]
	public class EnterTemporaryTagColourActivity : CalvingWorkflowStepBaseActivity<TempTagColourViewModel>
	{
		protected override string ScreenTitle
		{
			get
			{
				return ScreenTitles.TemporaryTagColourTitle;
			}
		}
		
		public EnterTemporaryTagColourActivity()
			: base(Resource.Layout.enter_temp_id_colour) { }

		protected override void Initialise()
		{
			var nextButton = FindViewById<Button>(Resource.Id.NextButton);
			// Hidden because choosing a colour advances on its own.
			nextButton.Visibility = global::Android.Views.ViewStates.Invisible;

			var tempTagColors = EnumUtil.ToList<TemporaryTagColor>();
			// Passed to the adapter together with the full colour list.
			var usedColors = ViewModel.GetUsedColors();

			var tempTagColourListAdapter = new TemporaryTagColourListAdapter(this, tempTagColors, usedColors);
			var birthTypeList = FindViewById<ListView>(Resource.Id.TagColourList);
			birthTypeList.Adapter = tempTagColourListAdapter;
			birthTypeList.ItemClick += listView_ItemClick;
		}

		private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Guards against a second tap recording another colour or navigating twice while the
			// first is handled.
			if (!InteractionEnabled)
				return;
			DisableInteraction();

			var tempTagColourListAdapter = (sender as ListView).Adapter as TemporaryTagColourListAdapter;
			// The colour comes from the adapter by row position.
			var tagColour = tempTagColourListAdapter[e.Position];

			ViewModel.Update(tagColour);

			if (IsEdit)
				Finish();
			else
				NavigateToScreen(GetNextScreen(true));
		}

		protected override void SetInputState()
		{
		}
	}
}
