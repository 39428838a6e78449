/*
 * Shows a live list of sync status items while syncing runs. Initialise hides the Next and Done
 * buttons and builds an adapter that reads ViewModel.SyncItems through a delegate. The list is
 * then refreshed from two sources: the download service's detail-updated event and a one-second
 * timer. Each refresh moves to the UI thread, copies the service's CurrentDownloadStatusDetail
 * into the view model, then calls SetData on the adapter. OnDestroy unhooks the event and stops
 * the timer. SyncDetailAdapter draws each item as a row.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDASuite.Core.Utilities;

using Android.Animation;
using Android.Graphics;

using Android.Content.Res;
using static Android.Resource;
using static Android.Resource.Attribute;
using DORVIREN.MINDAMobile.Core.Services;
using Android.Transitions;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DORVIREN.MINDAMobile.Android.Activities.SelectMore
{
	[Activity(Label="Sync detail", ConfigurationChanges=ConfigChanges.Orientation, ScreenOrientation=ScreenOrientation.Portrait)]
	public class SyncDetailActivity : WorkflowStepBaseActivity
	{
		public SyncDetailViewModel ViewModel { get; set; }

		private SyncDetailAdapter _adapter;

		protected ListView StatusList
		{
			get { return FindViewById<ListView>(Resource.Id.SyncDetailList); }
		}

		protected override bool AnalyticsNoSection { get { return true; } }

		/// <summary>
		/// System.Timers.Timer raises Elapsed every 1000 ms on a thread-pool thread, not the UI
		/// thread, so UpdateList has to marshal its work.
		/// </summary>
		private readonly Timer updateTimer = new Timer(1000);

		public SyncDetailActivity() : base(Resource.Layout.SelectMore_SyncDetail) { }

		protected override string ScreenTitle { get { return ViewModel.Title; } }

		protected override void Initialise()
		{
			Next.Visibility = ViewStates.Gone;
			Done.Visibility = ViewStates.Gone;

			MindaApplication.DownloadService.CurrentDownloadStatusDetailUpdated += UpdateList;

			// The adapter gets a delegate rather than a list, so it can read whatever SyncItems
			// holds at the time it asks.
			StatusList.Adapter = _adapter = new SyncDetailAdapter(this, () => ViewModel.SyncItems);
			updateTimer.Elapsed += UpdateList;
			updateTimer.Start();
			// This first call fills the list at once instead of leaving it empty until the first
			// timer tick or service event.
			UpdateList(this, EventArgs.Empty);
		}

		protected override void OnDestroy()
		{
			MindaApplication.DownloadService.CurrentDownloadStatusDetailUpdated -= UpdateList;
			updateTimer.Stop();
			base.OnDestroy();
		}

		private void UpdateList(object sender, EventArgs e)
		{
			// Both the service event and the timer can fire off the UI thread, so the view model
			// update and the adapter refresh run together on the UI thread.
			SafeRunOnUiThread(() =>
			{
				ViewModel.UpdateItems(MindaApplication.DownloadService.CurrentDownloadStatusDetail);
				_adapter.SetData();
			});
		}
	}

	public class SyncDetailAdapter : Adapters.MindaListAdapter<SyncDetailItemViewModel>
	{
		public SyncDetailAdapter(Activity context, Func<IEnumerable<SyncDetailItemViewModel>> itemSelector)
            :base(context, itemSelector) { }

		public override long GetItemId(int position)
		{
			 // The row position doubles as the id, so ids are not stable when the list contents
			 // change.
			 return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled row is reused when one is supplied; otherwise a new cell is inflated
			// without a parent.
			var view = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.SelectMore_SyncDetailCell, null);

			var item = Cache[position];

			view.FindViewById<TextView>(Resource.Id.CellName).Text = item.Name;
			view.FindViewById<TextView>(Resource.Id.CellStatus).Text = item.Status.Description();
			// A zero failure count shows a blank field rather than "0".
			view.FindViewById<TextView>(Resource.Id.CellFailures).Text = item.Failures == 0 ? "" : item.Failures.ToString();
			view.FindViewById<TextView>(Resource.Id.CellTimeTaken).Text = item.TimeTakenString;
			
			return view;
		}
	}
}
