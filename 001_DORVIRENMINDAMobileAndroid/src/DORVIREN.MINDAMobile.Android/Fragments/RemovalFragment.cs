/*
 * Runs the remove-animal section in the same way as the pregnancy diagnosis screen: a new-removal
 * button, a recent-events list, and a Bind on each resume that loads events in the background and
 * updates views on the UI thread. The list shows removals, not groups: every recent event's
 * Removals are flattened into one list for the adapter. A tap edits an editable unsent removal
 * when the feature is on, expands a multi-animal removal by its event id, and otherwise does
 * nothing. The view ids it looks up are the pregnancy_diagnosis and pregnantdiagnosis ids, as they
 * stand.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Android.Text;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
	[ScreenDescription ("Remove animal")]
	public class RemovalFragment : BaseSectionFragment
	{
		View view;
		HomeActivity _activity;

		public RemovalHomeViewModel ViewModel { get; set; }

        public override MindaSection SectionType => MindaSection.Removal;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			view = inflater.Inflate (Resource.Layout.fragment_removal, container, false);
			// The cast requires a HomeActivity host; the typed reference supplies
			// SafeRunOnUiThread and the adapter context.
			_activity = (HomeActivity)Activity;

			Initialise ();
			return view;
		}

		void Initialise ()
		{
			var newRemovalButton = view.FindViewById<Button> (Resource.Id.removal_new_button);

			newRemovalButton.Click += (object sender, EventArgs e) => {
                // Ignoring taps while Transitioning is true stops one gesture from opening
                // RemovalTypeActivity twice.
                if (Transitioning)
                {
                    return;
                }
                Transitioning = true;
				ViewModel.StartRemovalEvent ();
				Intent removalintent = new Intent (Activity, typeof(RemovalTypeActivity));
				Activity.StartActivity (removalintent);
			};

			var recentevents = view.FindViewById<ListView> (Resource.Id.pregnancy_diagnosis_recent_list);
			// The first adapter gets the unflattened RecentEvents; Bind replaces this with the
			// flattened removals once loading completes.
			recentevents.Adapter = new RecentRemovalListAdapter (_activity, ViewModel.RecentEvents);
			recentevents.ItemClick += RecentEvent_ItemClick;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			Bind ();
		}

		public override void Bind ()
		{
			// Before the first load, recents_desc is shown in place of recents_normal; the
			// background work below restores recents_normal.
			if (!ViewModel.HasLoadedEvents)
			{
				_activity.SafeRunOnUiThread (() => {
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_desc).Visibility = ViewStates.Visible;
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_normal).Visibility = ViewStates.Gone;
				});
			}

			// Loading runs on a thread-pool thread; the adapter, the unsent text and the
			// visibility changes all happen inside SafeRunOnUiThread.
			ThreadPool.QueueUserWorkItem(w => {
				ViewModel.LoadRecentEvents ();
				// SelectMany gives one list row per removal; for example, two events with 3 and 1
				// removals give four rows.
				_activity.SafeRunOnUiThread (() => {
					view.FindViewById<TextView>(Resource.Id.pregnancy_diagnosis_unsent_count).Text = ViewModel.UnsentEventsMessage;
					(view.FindViewById<ListView> (Resource.Id.pregnancy_diagnosis_recent_list).Adapter as RecentRemovalListAdapter).SetData (ViewModel.RecentEvents.SelectMany (x => x.Removals).ToList ());
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_desc).Visibility = ViewStates.Gone;
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_normal).Visibility = ViewStates.Visible;
				});
            });
		}

		void RecentEvent_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;
            // The position maps into the flattened removal list last passed to SetData.
            var item = (view.FindViewById<ListView>(Resource.Id.pregnancy_diagnosis_recent_list).Adapter as RecentRemovalListAdapter)[e.Position];

            // The edit check comes before the multi-animal check, so an editable multi-animal
            // removal opens for editing when the feature is on. In the final branch Transitioning
            // is cleared, because no activity starts and later taps must still work.
            if (item.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
            {
       
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Removal, "Edit unsent event");
                ViewModel.BeginEditEvent(item);
                
                var removalintent = new Intent(_activity, typeof(RemovalEventSummaryActivity));
                removalintent.PutExtra("IsEditingUnsent", true);
                StartActivity(removalintent);
            }
            else if (item.MultiAnimal)
            {
                TroubleshootingSupportService.Instance.RecordEvent (EventCategory.Removal, "View event group");
				
                // Only the event id goes to the expand screen, as the animaleventguid extra; no
                // session batch is set here.
                var actualEventId = item.EventId;
                Intent removalintent = new Intent (_activity, typeof(ExpandRecentRemovalEventActivity));
                removalintent.PutExtra ("animaleventguid", actualEventId);
                StartActivity (removalintent);
            } else
            {
                // No other select navs on this screen at the time.
                Transitioning = false;
            }
		}
       
	}
}
