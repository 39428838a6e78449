/*
 * Shows the Assign EID section: a button that starts a new EID assignment event and a list of
 * recent events that can be edited or viewed. OnCreateView inflates the layout, and Initialise
 * wires the button and the list to the view model. Each OnResume calls Bind, which reloads recent
 * events on a thread-pool thread and then updates the list, the unsent-events text and the loading
 * views on the UI thread. A tap on a list row picks one of three next screens, and the batch is
 * passed through the shared ApplicationSession, not the intent.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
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
    [ScreenDescription("Assign EID")]
    public class AssignEidFragment : BaseSectionFragment
    {
        /// <summary>
        /// Root of the inflated layout; every later FindViewById call, including the ones posted
        /// from the background work in Bind, searches inside it.
        /// </summary>
        View view;
        /// <summary>
        /// Host activity captured in OnCreateView and used as the adapter context, for UI-thread
        /// posting and to start the next screens.
        /// </summary>
        HomeActivity _activity;

        /// <summary>
        /// Not assigned in this file; it must be set before OnCreateView runs, because Initialise
        /// reads RecentEvents from it.
        /// </summary>
        public AssignEidHomeViewModel ViewModel { get; set; }

        ApplicationSession Session { get { return IoC.Get<ApplicationSession>(); } }
        public override MindaSection SectionType { get { return MindaSection.AssignEid; } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_assign_eid, container, false);
            _activity = Activity;

            // Initialise needs both view and _activity, so it runs only after both are assigned.
            Initialise();
            return view;
        }

        private void Initialise()
        {
            view.FindViewById<Button>(Resource.Id.btnCreateEvent).Click += delegate
            {
                // The shared Transitioning flag is set before the next screen starts, so a second
                // tap while it is set returns at once instead of starting the event twice.
                if (Transitioning) return;

                Transitioning = true;
                ViewModel.StartAssignEidEvent();
                var intent = new Intent(Activity, typeof(AssignEidEventDateActivity));
                Activity.StartActivity(intent);
            };

            var lvRecent = view.FindViewById<ListView>(Resource.Id.lvEvents);
            // The adapter starts with whatever RecentEvents holds now; Bind replaces its data
            // through SetData instead of creating a new adapter, so ItemClick always reads from
            // this same instance.
            lvRecent.Adapter = new RecentAssignEidListAdapter(_activity, ViewModel.RecentEvents, true);
            lvRecent.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(RecentEvent_ItemClick);

            view.FindViewById<Button>(Resource.Id.btnCreateEvent).SetText(Html.FromHtml("Assign EID"), TextView.BufferType.Normal);
        }

        public override void OnResume()
        {
            base.OnResume();
            Bind();
        }

        public override void Bind()
        {
            // Only a first load hides the list behind the loading view; once HasLoadedEvents is
            // true, a reload leaves the old list visible until the new data arrives.
            if (!ViewModel.HasLoadedEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.vwLoadingEvents).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.vwLoadedEvents).Visibility = ViewStates.Gone;
                });
            }

            // LoadRecentEvents runs off the UI thread, and every view change after it is posted
            // back through SafeRunOnUiThread, because Android views may only be touched on the UI
            // thread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();

                _activity.SafeRunOnUiThread(() =>
                {
                    (view.FindViewById<ListView>(Resource.Id.lvEvents).Adapter as RecentAssignEidListAdapter).SetData(ViewModel.RecentEvents);
                    view.FindViewById<TextView>(Resource.Id.txtUnsentEventsInfo).Text = ViewModel.UnsentEventsMessage;

                    view.FindViewById(Resource.Id.vwLoadingEvents).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.vwLoadedEvents).Visibility = ViewStates.Visible;
                });
            });
        }

        void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning) return;

            Transitioning = true;

            // e.Position indexes the adapter that Bind fills, so the item matches the row that was
            // tapped.
            var selectedItem = (view.FindViewById<ListView>(Resource.Id.lvEvents).Adapter as RecentAssignEidListAdapter)[e.Position];

            // Outcomes are checked in order: a recovered batch is always opened for editing, an
            // unsent batch is opened for editing only when EditUnsentEvents is on and its status
            // is editable, and any other row opens the group view.
            var recoveredItem = selectedItem as RecoveredAssignEidBatchModel;
            if (recoveredItem != null)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "Edit recovered event");
                ViewModel.BeginEditRecoveredEvent(recoveredItem);
                
                var intent = new Intent(_activity, typeof(AssignEidEventSummaryActivity));
                intent.PutExtra("IsEditingUnsent", true);
                StartActivity(intent);
                return;
            }

            if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) && selectedItem.Status.IsEditable())
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "Edit unsent event");
                ViewModel.BeginEditEvent(selectedItem);
              
                var intent = new Intent(_activity, typeof(AssignEidEventSummaryActivity));
                intent.PutExtra("IsEditingUnsent", true);
                // Cast throws InvalidCastException if any event is not an AnimalEvent; ToList
                // stores a new list in the session for the next screen.
                Session.CurrentEventBatch = new EventBatch { Events = selectedItem.Events.Cast<AnimalEvent>().ToList() };
                StartActivity(intent);
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "View event group");
            
            var startIntent = new Intent(_activity, typeof(ExpandRecentAssignEidEventActivity));
            Session.CurrentEventBatch = new EventBatch { Events = selectedItem.Events.Cast<AnimalEvent>().ToList() };
            
            StartActivity(startIntent);
        }
    }
}
