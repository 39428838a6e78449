/*
 * Shows the Body condition score section: a button that starts recording a new score event and a
 * list of recent score events. Setup in OnCreateView wires the button and list to the view model.
 * Bind runs on each resume: it loads recent events on a thread-pool thread, then posts the list
 * data, the unsent-events message and the loading views back to the UI thread. A tapped row opens
 * a recovered or editable unsent batch in the summary screen for editing, or otherwise opens the
 * group view, passing events through ApplicationSession.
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
    [ScreenDescription("Body condition score")]
    class BodyConditionScoreFragment : BaseSectionFragment
    {
        /// <summary>
        /// Inflated root view; FindViewById calls made from background callbacks search within it.
        /// </summary>
        View view;
        HomeActivity _activity;

        /// <summary>
        /// Must be set before OnCreateView, since Initialise reads RecentEvents from it and the
        /// handlers call into it.
        /// </summary>
        public BodyConditionScoreHomeViewModel ViewModel { get; set; }
        /// <summary>
        /// Resolved from IoC on every read rather than stored.
        /// </summary>
        public ApplicationSession Session { get { return IoC.Get<ApplicationSession>(); } }

        public override MindaSection SectionType { get { return MindaSection.BodyConditionScore; } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_body_condition_score, container, false);
            _activity = Activity;

            Initialise();
            return view;
        }

        private void Initialise()
        {
            view.FindViewById<Button>(Resource.Id.btnCreateEvent).Click += delegate
            {
                // Guard against a double tap: once the shared flag is set, later taps return until
                // it is cleared.
                if (Transitioning) return;
                Transitioning = true;
                ViewModel.StartBodyConditionScoreEvent();
                var intent = new Intent(_activity, typeof(BodyConditionScoreEventDateActivity));
                _activity.StartActivity(intent);
            };

            var lvRecent = view.FindViewById<ListView>(Resource.Id.lvEvents);
            // Created once here; Bind only swaps its data through SetData, so the ItemClick
            // handler and Bind both use this instance.
            lvRecent.Adapter = new RecentBodyConditionScoreListAdapter(_activity, ViewModel.RecentEvents);
            lvRecent.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(RecentEvent_ItemClick);

            view.FindViewById<Button>(Resource.Id.btnCreateEvent).SetText(Html.FromHtml("Record BCS"), TextView.BufferType.Normal);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Reloading on every resume refreshes the list after the event screens return here.
            Bind();
        }

        public override void Bind()
        {
            // The loading view covers the list only until the first load; later reloads keep the
            // current rows visible.
            if (!ViewModel.HasLoadedEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.vwLoadingEvents).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.vwLoadedEvents).Visibility = ViewStates.Gone;
                });
            }

            // The load runs on a thread-pool thread so the UI thread is not blocked; view updates
            // are posted back because views may be changed only on the UI thread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();

                _activity.SafeRunOnUiThread(() =>
                {
                    (view.FindViewById<ListView>(Resource.Id.lvEvents).Adapter as RecentBodyConditionScoreListAdapter).SetData(ViewModel.RecentEvents);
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

            var selectedItem = (view.FindViewById<ListView>(Resource.Id.lvEvents).Adapter as RecentBodyConditionScoreListAdapter)[e.Position];

            // A recovered batch goes to editing before any feature check, so it opens for editing
            // even when EditUnsentEvents is off.
            var recoveredItem = selectedItem as RecoveredBodyConditionScoreBatchModel;
            if (recoveredItem != null)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Edit recovered event");

                ViewModel.BeginEditRecoveredEvent(recoveredItem);
                
                var startIntent = new Intent(_activity, typeof(BodyConditionScoreEventSummaryActivity));
                // Both edit branches pass IsEditingUnsent as true to the summary screen.
                startIntent.PutExtra("IsEditingUnsent", true);
                StartActivity(startIntent);
                return;
            }

            // Both conditions are needed: with the feature off, or with a non-editable status, the
            // row falls through to the read-only group view.
            if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) && selectedItem.Status.IsEditable())
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Edit unsent event");

                ViewModel.BeginEditEvent(selectedItem);

                var startIntent = new Intent(_activity, typeof(BodyConditionScoreEventSummaryActivity));
                startIntent.PutExtra("IsEditingUnsent", true);
                // Events travel through the session, not the intent; Cast throws
                // InvalidCastException if any event is not an AnimalEvent.
                Session.CurrentEventBatch = new EventBatch { Events = selectedItem.Events.Cast<AnimalEvent>().ToList() };
                StartActivity(startIntent);
                return;
            }

            // Fallback for any row that is neither recovered nor editable.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "View event group");
            var intent = new Intent(_activity, typeof(ExpandRecentBodyConditionScoreEventActivity));
            Session.CurrentEventBatch = new EventBatch { Events = selectedItem.Events.Cast<AnimalEvent>().ToList() };
            StartActivity(intent);
        }
    }
}
