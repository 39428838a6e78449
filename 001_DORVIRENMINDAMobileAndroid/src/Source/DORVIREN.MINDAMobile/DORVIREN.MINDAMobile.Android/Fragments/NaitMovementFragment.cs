/*
 * Shows the NAIT movement home screen: a button that starts a new movement event, and a list of
 * recent events loaded off the UI thread. OnCreateView inflates the layout and wires the button
 * and list once. OnResume then calls Bind, which reloads the recent events through the view model
 * on a pool thread, pushes them into the existing adapter and swaps the loading view for the main
 * content. Both click handlers check and set the inherited Transitioning flag, so a second tap
 * while it is set opens no second screen.
 */
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("NAIT movement")]
    public class NaitMovementFragment : BaseSectionFragment
    {

        private View view;

        public NaitMovementHomeViewModel ViewModel { get; set; }

        public override MindaSection SectionType
        {
            get { return MindaSection.NaitMovement; }
        }

        private HomeActivity _activity;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Used to set up base fields
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_naitmovement, container, false);
            // Cached so that later callbacks, including the background work in Bind, post their UI
            // updates through this activity.
            _activity = Activity;

            Initialise();

            return view;

        }
        private void Initialise()
        {
            // add click event to NaitMovement button
            view.FindViewById<Button>(Resource.Id.NaitMovementButton).Click += (sender, e) =>
            {
                if (Transitioning)
                {
                    return;
                }
                Transitioning = true;
                
                // The view model starts the new event before the date-picking activity is
                // launched.
                ViewModel.StartNaitMovementEvent();

                Intent intent = new Intent(Activity, typeof (NaitMovementPickDateActivity));
                ((HomeActivity)Activity).StartActivity(intent);
            };

            // Set up recent events
            ListView recentEvents = view.FindViewById<ListView>(Resource.Id.NaitMovementListView);
            // The adapter is created only here, with the view model's current list. Bind later
            // swaps its data through SetData and casts the list's adapter back to this type, so
            // the two must stay the same type.
            recentEvents.Adapter = new RecentNaitMovementListAdapter(_activity, ViewModel.RecentEvents);
                
            recentEvents.ItemClick += RecentEvent_ItemClick;
        }

        public override void OnResume()
        {
            base.OnResume();
            Bind();
        }

        public override void Bind()
        {
            // Refresh recent events
            if (!ViewModel.HasLoadedEvents)
            {
                // The loading view covers the content only until the first load has finished. On
                // later resumes the old list stays visible while it refreshes.
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.LoadingView).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.MainContent).Visibility = ViewStates.Gone;
                });
            }
            // LoadRecentEvents runs on a pool thread so the UI thread is not blocked. Every view
            // change after it is posted back through SafeRunOnUiThread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();

                _activity.SafeRunOnUiThread(() =>
                {
                    // Update unsubmitted status label
                    view.FindViewById<TextView>(Resource.Id.unsubmittedMessageLabel).Text = ViewModel.UnsentEventsMessage;

                    ListView listView = view.FindViewById<ListView>(Resource.Id.NaitMovementListView);
                    RecentNaitMovementListAdapter adapter = listView.Adapter as RecentNaitMovementListAdapter;
                    // The existing adapter gets the new events, so the list keeps its adapter and
                    // click wiring.
                    adapter.SetData(ViewModel.RecentEvents);

                    // Runs after every completed load, so the content is shown even when the
                    // loading view was never made visible.
                    view.FindViewById(Resource.Id.LoadingView).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.MainContent).Visibility = ViewStates.Visible;
                });
            });
        }

        private void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;

            // Redirect to the expanded event page
            ListView movementHistory = view.FindViewById<ListView>(Resource.Id.NaitMovementListView);
            // The tapped row's model is read from the adapter at the clicked position.
            RecentNaitMovementModel viewModel = (movementHistory.Adapter as RecentNaitMovementListAdapter)[e.Position];

            // An event goes to the summary screen in edit mode only when its status is editable
            // and the EditUnsentEvents feature is on. Every other event, including an editable one
            // with the feature off, falls through to the expanded view.
            if (viewModel.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
            {
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "Edit unsent event");
                ViewModel.BeginEditEvent(viewModel);
                Intent intent = new Intent(_activity, typeof(NaitMovementEventSummaryActivity));
                // Marks this summary launch as an edit of an unsent event rather than a new one.
                intent.PutExtra("IsEditingUnsent", true);
                StartActivity(intent);
                return;
            }

			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "View event group");

            // Expanded event page
            string eventGuid = viewModel.EventId;
            Intent series = new Intent(_activity, typeof(ExpandRecentNaitMovementEventActivity));
            // The event's id is passed under the "animaleventguid" key for the expanded activity
            // to read.
            series.PutExtra("animaleventguid", eventGuid);
            StartActivity(series);
        }
    }
}
