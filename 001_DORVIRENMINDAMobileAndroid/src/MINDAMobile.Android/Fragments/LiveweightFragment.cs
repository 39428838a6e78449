/*
 * Shows the liveweight section, which has a button that starts a new liveweight event and a list
 * of recent event batches loaded in the background. OnCreateView inflates the layout, and
 * Initialise wires the button and the list to the view model, so ViewModel must be assigned before
 * the view is created. Each resume calls Bind, which reloads recent events on a thread-pool thread
 * and applies them on the UI thread. Tapping a list item either edits or views that batch,
 * depending on its type and status, and passes the batch to the next screen through the shared
 * ApplicationSession.
 */
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Liveweight")]
    internal class LiveweightFragment : BaseSectionFragment
    {
        /// <summary>
        /// Root of the inflated layout; every view lookup in this class searches it, so it can only
        /// be used after OnCreateView.
        /// </summary>
        View view;
        HomeActivity _activity;

        public LiveweightHomeViewModel ViewModel { get; set; }

        /// <summary>
        /// Resolved from the IoC container on each access; the item-click paths set
        /// CurrentEventBatch on it to hand a batch to the next activity.
        /// </summary>
        public ApplicationSession Session
        {
            get { return DORVIREN.MINDASuite.Core.Infrastructure.IoC.Get<ApplicationSession>(); }
        }

        public override MindaSection SectionType
        {
            get { return MindaSection.Liveweight; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.AnimalHealth, container, false);
            _activity = this.Activity;

            Initialise();

            return view;
        }

        void Initialise()
        {
            view.FindViewById<Button>(Resource.Id.buttonStartEvent).Click += (sender, e) =>
            {
                // Returns early once Transitioning is set, so a quick second tap does not start
                // the event twice or open a second screen.
                if (Transitioning) return;

                Transitioning = true;
                ViewModel.StartLiveweightEvent();

                var nextStageIntent = new Intent(_activity, typeof(LiveweightEventDateActivity));
                _activity.StartActivity(nextStageIntent);
            };

            ListView listview = view.FindViewById<ListView>(Resource.Id.listRecentEvents);
            // The adapter starts with whatever RecentEvents holds at this point; Bind replaces its
            // data after the background load.
            listview.Adapter = new RecentLiveweightListAdapter(_activity, ViewModel.RecentEvents);
            listview.ItemClick += RecentEvent_ItemClick;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.Bind();
        }

        public override void Bind()
        {
            // The progress view is shown only until events have loaded once; later resumes keep
            // the current list visible while it refreshes.
            if (!ViewModel.HasLoadedEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.health_progress_layout).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.health_contents).Visibility = ViewStates.Gone;
                });
            }
            
            // Loading runs off the UI thread, and each view change is passed back through
            // SafeRunOnUiThread.
            ThreadPool.QueueUserWorkItem((w) =>
            {
                ViewModel.LoadRecentEvents();

                _activity.SafeRunOnUiThread(() =>
                {
                    (view.FindViewById<ListView>(Resource.Id.listRecentEvents).Adapter as RecentLiveweightListAdapter).SetData(ViewModel.RecentEvents);

                    view.FindViewById<TextView>(Resource.Id.textOutstandingEvents).Text = ViewModel.UnsentEventsMessage;

                    view.FindViewById(Resource.Id.health_progress_layout).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.health_contents).Visibility = ViewStates.Visible;
                });
            });
        }

        void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning) return;

            Transitioning = true;
            var item = (view.FindViewById<ListView>(Resource.Id.listRecentEvents).Adapter as RecentLiveweightListAdapter)[e.Position] as RecentLiveweightBatchModel;

            var unsentBatchModel = item as RecoveredLiveweightBatchModel;
            // Recovered batches are checked first, so they always open the summary screen for
            // editing, whatever the feature flag or their status.
            if (unsentBatchModel != null)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "Edit recovered event");

                ViewModel.BeginEditRecoveredEvent(unsentBatchModel);

                var nextActivity = new Intent(_activity, typeof(LiveweightEventSummaryActivity));
                nextActivity.PutExtra("IsEditingUnsent", true);
                StartActivity(nextActivity);

                return;
            }

            // Other batches are edited only when the feature is enabled and their status allows
            // it; the session batch is set before StartActivity so the summary screen can read it.
            if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) && item.Status.IsEditable())
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "Edit unsent event");

                ViewModel.BeginEditEvent(item);

                var nextActivity = new Intent(_activity, typeof(LiveweightEventSummaryActivity));
                nextActivity.PutExtra("IsEditingUnsent", true);

                Session.CurrentEventBatch = new EventBatch() { Events = item.Events.Cast<AnimalEvent>().ToList() };

                StartActivity(nextActivity);

                return;
            }

            // In every other case the batch is only viewed, and its events are placed in a new
            // EventBatch in the session for the expanded screen.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "View event group");

            var expandGroupActivity = new Intent(_activity, typeof(ExpandRecentLiveweightEventActivity));
            Session.CurrentEventBatch = new EventBatch() { Events = item.Events.Cast<AnimalEvent>().ToList() };
            StartActivity(expandGroupActivity);
        }

    }
}
