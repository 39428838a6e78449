/*
 * Shows recent body condition score events, filtered to one score when the starting intent carries
 * a "BreakdownFilter" value. The list adapter pulls the filtered events through a lambda, and
 * UpdateBatchList reruns the filter and refreshes the adapter on every resume and after each
 * removal. A row's remove command deletes that event after confirmation. Tapping a row opens the
 * score editor only when unsent-event editing is enabled and the event's status allows editing.
 * The screen closes itself once the filter leaves no events.
 */
namespace DORVIREN.MINDAMobile.Android
{
	using DORVIREN.MINDAMobile.Android.Adapters;
	using DORVIREN.MINDAMobile.Core.Domain;
	using DORVIREN.MINDAMobile.Core.Utilities;
	using DORVIREN.MINDAMobile.Core.ViewModels;
	using DORVIREN.MINDASuite.Core.Android;
	using DORVIREN.MINDASuite.Core.Utilities;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Content.PM;
	using global::Android.Runtime;
	using global::Android.Views;
	using global::Android.Widget;
	using System.Linq;
	using AlertDialog = global::Android.App.AlertDialog;
	using Debug = System.Diagnostics.Debug;

    [Activity(Label = "Breakdown", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize)]
	public class BodyConditionScoreBreakdownActivity : WorkflowStepBaseActivity
	{
		private BodyConditionScoreBatchAdapter _eventBatchAdapter;
		public BodyConditionScoreBreakdownViewModel ViewModel { get; set; }

		protected string TAG => string.Format("{0} {1}", MobileAppConstants.TAG, "BodyConditionScoreBreakdownActivity");

		private ListView RecentEventsListView => FindViewById<ListView>(Resource.Id.last_recordings_list_dates);

		protected override string ScreenTitle => ViewModel.Title;

		protected override bool ShowAnimalHeader => false;

		public BodyConditionScoreBreakdownActivity()
			: base(Resource.Layout.BodyConditionScoreBreakdown)
        {
        }

		protected override void Initialise()
		{
			// A value of -1 means no filter: a missing extra gives -1, then a null FilteredScore,
			// and the label reads "All".
			int breakdownFilterIntValue = Intent.GetIntExtra("BreakdownFilter", -1);
			ViewModel.FilteredScore = breakdownFilterIntValue == -1 ? (Score?)null : (Score)breakdownFilterIntValue;

			this.Next.Visibility = ViewStates.Gone;
			this.FindViewById<TextView>(Resource.Id.breakdown_filter_text).Text = ViewModel.FilteredScore?.Description() ?? "All";
			this.FindViewById<TextView>(Resource.Id.edit_text).Text = ViewModel.TapToEditText;
			RecentEventsListView.Adapter = this._eventBatchAdapter = new BodyConditionScoreBatchAdapter(this, () => ViewModel.FilteredRecentEvents);
			// The adapter can raise several commands, and only its remove command is handled here.
			this._eventBatchAdapter.CommandInvoked += (sender, e) =>
			{
				if (e.Command != this._eventBatchAdapter.RemoveCommand)
				{
					return;
				}

				if (!InteractionEnabled)
				{
					return;
				}
				DisableInteraction();
				DialogContentHelper
					.Build(ViewModel.DeleteBatchItemDialog, this, (s, be) =>
							{
								// Removes the event by its EventId, then refreshes the list, which
								// finishes the screen if that was the last matching event.
								ViewModel.RemoveBodyConditionScore(e.Item.EventId);
								this.UpdateBatchList();
							}, null, EnableInteraction)
					.Show();
			};
			RecentEventsListView.ItemClick += RecentEventsListView_ItemClick;
		}

		protected override void OnResume()
		{
			base.OnResume();
			UpdateBatchList();
		}

		/// <summary>
		/// Rows are checked in order: first the feature switch, then the event's editability, then
		/// the interaction guard.
		/// </summary>
		private void RecentEventsListView_ItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			var recentEvent = _eventBatchAdapter[e.Position];

			if (!FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) || !recentEvent.Status.IsEditable())
			{
				return;
			}

			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			// Sets the tapped row's animal as the subject before the score editor opens in edit
			// mode.
			ViewModel.RecordEventForAnimal(recentEvent.Animal);
			Intent intent = new Intent(this, typeof(BodyConditionScoreEnterScoreActivity));
			intent.PutExtra("IsEdit", true);
			StartActivity(intent);
        }

		/// <summary>
		/// Filters before refreshing the adapter, so the adapter reads the new list. The edit hint
		/// is shown only when some item can be edited.
		/// </summary>
		public void UpdateBatchList()
		{
			this.SafeRunOnUiThread(() =>
			{
				this.ViewModel.FilterEvents();
				this._eventBatchAdapter.SetData();
				FindViewById(Resource.Id.edit_text).Visibility = ViewModel.AnyItemsEditable ? ViewStates.Visible : ViewStates.Gone;
				if (!ViewModel.FilteredRecentEvents.Any())
				{
					this.Finish();
				}
			});
		}
	}
}
