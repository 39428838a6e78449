/*
 * Runs the heat section screen: a button that starts a new heat event and opens animal selection,
 * and a list of recent heat events loaded in the background. OnCreateView inflates the layout and
 * wires the click handlers once. OnResume subscribes to notification sync and rebinds, and OnPause
 * removes that subscription. Bind loads recent events on a thread pool thread, then flattens their
 * date groups into the list adapter on the UI thread. Tapping a recent event either opens it for
 * editing or expands a multi-animal group.
 */
namespace DORVIREN.MINDAMobile.Android.Fragments;

using global::Android.Content;
using global::Android.OS;
using global::Android.Views;
using global::Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Linq;
using System.Threading;
using AlertDialog = global::Android.App.AlertDialog;
using global::Android.Text;

[ScreenDescription("Heat")]
class HeatFragment : BaseSectionFragment
{
    View view;
    HomeActivity _activity;
    /// <summary>
    /// Looked up on every access rather than cached, so it only works once the view has been
    /// inflated.
    /// </summary>
    private TextView _recordHeatTextView => view.FindViewById<TextView>(Resource.Id.record_heat_textview);

    public HeatHomeViewModel ViewModel { get; set; }

    public override MindaSection SectionType => MindaSection.Heat;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        view = inflater.Inflate(Resource.Layout.heat_layout, container, false);
        // The cast gives null if the host is not a HomeActivity; every later use of the activity
        // assumes it is one.
        _activity = Activity as HomeActivity;
        // Must come after view and _activity are assigned, because Initialise looks up child views
        // and builds intents from the activity.
        Initialise();

        return view;
    }

    void Initialise()
    {
        view.FindViewById<RelativeLayout>(Resource.Id.onscreenheatbutton).Click += (sender, e) =>
        {
            // The flag stops a second tap from launching a second screen while the first is still
            // starting.
            if (Transitioning)
                return;
            Transitioning = true;
            ViewModel.StartHeatEvent();
            var nextIntent = new Intent(_activity, typeof(HeatChooseAnimalActivity));
            _activity.StartActivity(nextIntent);
        };

        var recentEvents = view.FindViewById<ListView>(Resource.Id.recentheatEventListview);
        // The adapter starts with the raw date groups; Bind later replaces its data with the
        // flattened list of heats.
        recentEvents.Adapter = new RecentHeatListAdapter(_activity, ViewModel.RecentEvents);
        recentEvents.ItemClick += RecentEvent_ItemClick;
    }

    public override void OnResume()
    {
        base.OnResume();

        // Subscribed only while the fragment is resumed and removed in OnPause, so a paused
        // fragment never redraws its text from a sync.
        MindaApplication.NotificationDownloadService.NotificationSyncSucceeded += NotificationSyncSucceeded;

        Bind();
    }

    public override void OnPause()
    {
        MindaApplication.NotificationDownloadService.NotificationSyncSucceeded -= NotificationSyncSucceeded;
        base.OnPause();
    }

    public override void Bind()
    {
        // The loading panel appears only before the first load; later resumes keep the current
        // list visible while it refreshes.
        if (!ViewModel.HasLoadedEvents)
        {
            _activity.SafeRunOnUiThread(() =>
            {
                view.FindViewById(Resource.Id.DownloadingContent).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.HeatWelcomeContainer).Visibility = ViewStates.Gone;
            });
        }

        // Loading runs off the UI thread, and every view change is sent back through
        // SafeRunOnUiThread.
        ThreadPool.QueueUserWorkItem(w =>
        {
            ViewModel.LoadRecentEvents();

            _activity.SafeRunOnUiThread((Action)(() =>
            {
                (view.FindViewById<ListView>(Resource.Id.recentheatEventListview).Adapter as RecentHeatListAdapter)
                    .SetData(ViewModel.RecentEvents.SelectMany((RecentHeatEventDateGroupModel x) => x.Heats).ToList());

                view.FindViewById<TextView>(Resource.Id.recently_submit_label).Text = ViewModel.UnsentEventsMessage;

                view.FindViewById(Resource.Id.DownloadingContent).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.HeatWelcomeContainer).Visibility = ViewStates.Visible;
                // RecordHeatText is parsed as HTML, so markup in it is rendered rather than shown
                // as text.
                _recordHeatTextView.SetText(Html.FromHtml(ViewModel.RecordHeatText), TextView.BufferType.Normal);
            }));
        });

    }

    private void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        if (Transitioning)
            return;

        Transitioning = true;
        var heat = (view.FindViewById<ListView>(Resource.Id.recentheatEventListview).Adapter as RecentHeatListAdapter)[e.Position];
        // Editing needs both an editable status and the feature flag. Otherwise a multi-animal
        // event opens its group view.
        if (heat.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Edit unsent event");
            ViewModel.BeginEditEvent(heat);
            var nextIntent = new Intent(_activity, typeof(HeatEventSummaryActivity));
            nextIntent.PutExtra("IsEditingUnsent", true);
            StartActivity(nextIntent);
        }
        else if (heat.MultiAnimal)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "View event group");
            var eventId = heat.EventId;
            var nextIntent = new Intent(_activity, typeof(ExpandRecentHeatEventActivity));
            // The group screen receives the event id under the "animaleventguid" key.
            nextIntent.PutExtra("animaleventguid", eventId);
            StartActivity(nextIntent);
        }
        else
            Transitioning = false;
    }

    private void NotificationSyncSucceeded()
    {
        // The wearable count is updated on the sync's own thread, and only the text change is
        // moved onto the UI thread.
        ViewModel.UpdateWearableHeatCount();

        _activity.SafeRunOnUiThread(() =>
        {
            _recordHeatTextView.SetText(Html.FromHtml(ViewModel.RecordHeatText), TextView.BufferType.Normal);
        });
    }
}
