/*
 * Lists calvings that still carry temporary tags and lets the user open one or delete its tag.
 * Each resume reloads the list from the view model and builds a new adapter. Opening a calving
 * first selects it in the view model; if the dam has left the herd, a dialog must be confirmed
 * before moving on. Deletion is confirmed in a dialog that cannot be cancelled, and the screen
 * closes once no temp tags remain.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Util;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Resolve temp tag", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingResolveTempTag)]
	public class ResolveTempTagActivity : WorkflowStepBaseActivity
	{
		protected override bool ShowAnimalHeader =>
			false;

		/// <summary>
		/// The title is read from ViewModel, so that property must be set before the title is used.
		/// </summary>
		protected override string ScreenTitle =>
			ViewModel.Title;

		private TempTagDateGroupListAdapter tempTagDateGroupListAdapter;

		/// <summary>
		/// Public and settable, so it is supplied from outside; OnResume depends on it being set by
		/// then.
		/// </summary>
		public ResolveTempTagsViewModel ViewModel { get; set; }

		public ResolveTempTagActivity()
			: base(Resource.Layout.resolve_temp_id_list) { }

		protected override void Initialise()
		{
			// hide the unused next button
			Next.Visibility = global::Android.Views.ViewStates.Invisible;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Reloaded on each resume so changes made on later screens show up when the user
			// returns.
			ViewModel.LoadTempTagCalvings();
			BindTempTagCalvings();
		}

		private void BindTempTagCalvings()
		{
			var tempTagCalvingsList = FindViewById<ListView>(Resource.Id.TempTagsCalvingsList);

			// Both the row tap and the remove button are routed back through this activity's
			// handlers.
			tempTagDateGroupListAdapter = new TempTagDateGroupListAdapter(this, ViewModel.TempTagCalvings, TempTags_ItemClick, RemoveTempTag_ButtonClick);
			tempTagCalvingsList.Adapter = tempTagDateGroupListAdapter;
		}

		private void TempTags_ItemClick(Core.ViewModels.RecentCalvingModel calving)
		{
			if (!InteractionEnabled)
				return;
			DisableInteraction();

			ViewModel.SelectCalvingEvent(calving.Event);

			// With the dam gone, the positive button moves on to the next screen, and dismissing
			// the dialog re-enables interaction.
			if (!ViewModel.DamIsInHerd)
				DORVIREN.MINDASuite.Core.Android.DialogContentHelper.Build(
					ViewModel.DamNoLongerInHerdDialog,
					this,
					new EventHandler<global::Android.Content.DialogClickEventArgs>((s, e) =>
					{
						NavigateToScreen(GetNextScreen(true));
					}), null, () =>
					{
						EnableInteraction();
					}).Show();
			else
				NavigateToScreen(GetNextScreen(true));
		}

		private void RemoveTempTag_ButtonClick(RecentCalvingModel calving)
		{
			if (!InteractionEnabled)
				return;
			DisableInteraction();

			var dlg = DORVIREN.MINDASuite.Core.Android.DialogContentHelper.Build(
				ViewModel.GetDeleteTempTagDialog(calving.TempTagId),
				this,
				(s, evt) =>
				{
					ViewModel.DeleteTempTag(calving);
					// The existing adapter gets the refreshed list instead of being rebuilt.
					tempTagDateGroupListAdapter.SetData(ViewModel.TempTagCalvings);
				},
				(s, evt) =>
				{
					// Do nothing
				},
				() =>
				{
					EnableInteraction();

					// Runs on dismiss, after either button, so the screen closes only once the
					// last temp tag is gone.
					if (ViewModel.AllTempTagsRemoved())
						Finish();
				});

			// Only the two buttons can close the dialog; the back key and taps outside it are
			// ignored.
			dlg.SetCancelable(false);
			dlg.SetCanceledOnTouchOutside(false);
			dlg.Show();
		}
	}
}
