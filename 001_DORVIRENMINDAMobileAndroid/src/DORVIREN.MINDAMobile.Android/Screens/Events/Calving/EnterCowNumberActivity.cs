/*
 * Finds the cow for a calving event by reusing the single-animal lookup screen. After the base
 * class handles the chosen animal, edit mode closes this screen and returns; otherwise the
 * calf-sex screen is started directly. Tag-mismatch and no-herd results are added to the base list
 * of prioritised lookup errors.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Animal", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingAnimal)]
	public class EnterCowNumberActivity : ChooseSingleAnimalActivity
	{
		public override string LookupTrackingLabel =>
			"Calving cow";

		protected override string TAG =>
			$"{MobileAppConstants.TAG} {nameof(EnterCowNumberActivity)}";

		protected override Tab ApsTab =>
			Tab.Reproduction;

		protected override void Initialise()
		{
			// Set before base.Initialise runs, so it is already in place during the base setup.
			ForceShowDiscard = true;
			base.Initialise();
		}

		protected override void GoToNextScreen()
		{
			base.GoToNextScreen();

			if (IsEdit)
			{
				Finish();
				return;
			}

			// Outside edit mode, this opens the calf-sex step with an explicit intent rather than
			// through NavigateToScreen.
			var intent = new Intent(this, typeof(EnterCalfSexActivity));
			this.StartActivity(intent);
		}

		protected override List<Core.ViewModels.FindCowResult> PrioritisedErrorResults
		{
			get
			{
				var results = new List<Core.ViewModels.FindCowResult>
				{
					Core.ViewModels.FindCowResult.TagMismatch,
					Core.ViewModels.FindCowResult.NoHerd
				};
				// The two extra results go after the base class entries, which keeps the base
				// order first.
				return base.PrioritisedErrorResults.Concat(results).ToList();
			}
		}
	}
}
