/*
 * Shows the dry-off section: a start button that begins a new dry-off event and opens animal
 * selection, and a list of recent events. Bind reloads recent events on a thread-pool thread. It
 * then posts to the UI thread to refresh the list adapter and the unsent message, and to swap the
 * loading panel for the list. Tapping a recent event leads to one of three paths: editing a
 * recovered batch, editing an unsent event when the feature is enabled, or read-only viewing.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
	[ScreenDescription("Dry off")]
    public class DryOffFragment : BaseSectionFragment
    {
        private View view;
        private HomeActivity _activity;

        public DryOffHomeViewModel ViewModel { get; set; }
        /// <summary>
        /// Resolved from the IoC container on every access rather than stored.
        /// </summary>
        public ApplicationSession Session => IoC.Get<ApplicationSession>();
        public override MindaSection SectionType => MindaSection.DryOff;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_dry_off_home, container, false);

            _activity = Activity;
			Initialise();
            return view;
        }

        private void Initialise()
        {
            view.FindViewById<Button>(Resource.Id.start_dry_off_button).Click += (sender, e) =>
            {
                if (Transitioning)
                    return;
                Transitioning = true;
                // The event is started in the view model before the animal-choice activity opens.
                ViewModel.StartDryOffEvent();

                var nextPageIntent = new Intent(_activity, typeof(DryOffChooseAnimalActivity));
                _activity.StartActivity(nextPageIntent);
            };

            var recentEventsList = view.FindViewById<ListView>(Resource.Id.recent_dry_off_list);
            // Built once with the current events; Bind later swaps its contents with SetData
            // instead of creating a new adapter.
            recentEventsList.Adapter = new RecentDryOffEventsAdapter(_activity, ViewModel.RecentEvents);
            recentEventsList.ItemClick += RecentEvent_ItemClick;
        }

        public override void OnResume()
        {
            base.OnResume();
            Bind();
        }

        public override void Bind()
        {
            // The loading panel appears only before the first load has finished.
            if (!ViewModel.HasLoadedEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.loading_recent_events_container).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.recent_dry_off_list_container).Visibility = ViewStates.Gone;
                });
            }

            ThreadPool.QueueUserWorkItem((w) =>
            {
                ViewModel.LoadRecentEvents();
                // Runs after LoadRecentEvents returns. The cast depends on the adapter assigned in
                // Initialise still being the list's adapter.
                _activity.SafeRunOnUiThread(() => {
                    (view.FindViewById<ListView>(Resource.Id.recent_dry_off_list).Adapter as RecentDryOffEventsAdapter)
                        .SetData(ViewModel.RecentEvents);
                    view.FindViewById<TextView>(Resource.Id.no_uploaded_dry_off_events_message).Text = ViewModel.UnsentEventsMessage;

                    view.FindViewById(Resource.Id.loading_recent_events_container).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.recent_dry_off_list_container).Visibility = ViewStates.Visible;
                });
            });
        }

        private void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
                return;
            Transitioning = true;
            // The adapter is indexed by the tapped row position.
            var item = ((sender as ListView).Adapter as RecentDryOffEventsAdapter)[e.Position];

            // Recovered batches are checked first. Otherwise an editable status opens the editor
            // only when the EditUnsentEvents feature is on; any other event opens read-only
            // detail.
            var recoveredModel = item as RecoveredDryOffEventBatchViewModel;
            if (recoveredModel != null) {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "Edit recovered event");
                ViewModel.BeginEditRecoveredEvent(recoveredModel);
                var savePage = new Intent(_activity, typeof(DryOffSummaryActivity));
                // Both editing paths open the summary screen with IsEditingUnsent set to true.
                savePage.PutExtra("IsEditingUnsent", true);
                StartActivity(savePage);
            } else if (item.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents)) {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "Edit unsent event");
                ViewModel.BeginEditEvent(item);
                var savePage = new Intent(_activity, typeof(DryOffSummaryActivity));
                savePage.PutExtra("IsEditingUnsent", true);
                StartActivity(savePage);
            } else {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.DryOff, "View event group");
                // The tapped batch's events are selected in the view model before the detail
                // activity reads them.
                ViewModel.SelectEventBatch(item.Events);

                StartActivity(new Intent(_activity, typeof(DryOffViewEventDetailActivity)));
            }
        }
    }
}
