/*
 * Home screen of the tag section, with a record-tag button that starts a new tag event and a list
 * of recent tag events that is refreshed every time the fragment resumes. The inherited
 * Transitioning flag blocks a second tap while a screen change is under way. It is set on a tap
 * and cleared in OnResume, or cleared at once when a list tap opens nothing. Recent events load on
 * a thread-pool thread, and the results are posted to the views on the UI thread through the
 * hosting HomeActivity.
 */
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Tag animal")]
    public class TagFragment : BaseSectionFragment
    {
        private View view;
        private HomeActivity _activity;
        private RecentTagListAdapter _adapter;

        public TagHomeViewModel ViewModel { get; set; }

        public override MindaSection SectionType => MindaSection.Tag;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_tag_home, container, false);
            // The host must be a HomeActivity, because Bind later relies on it to post work to the
            // UI thread.
            _activity = (HomeActivity)Activity;

            Initialise();

            return view;
        }

        private void Initialise()
        {
            view.FindViewById<Button>(Resource.Id.btnRecordTag).Click += (sender, e) =>
            {
                // Ignores repeat taps until OnResume clears the flag after the user returns to
                // this screen.
                if (Transitioning)
                    return;

                Transitioning = true;
                ViewModel.StartTagEvent();
                var intent = new Intent(Activity, typeof(TagPickDateActivity));
                Activity.StartActivity(intent);
            };

            (view.FindViewById<Button>(Resource.Id.btnRecordTag) as TextView).SetText(Html.FromHtml("Record tag"), TextView.BufferType.Normal);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Returning from a launched screen re-enables taps, and Bind reloads the list so newly
            // recorded events appear.
            Transitioning = false;
            Bind();
        }

        public override void Bind()
        {
            // The loading placeholder replaces the list only before the first load. Later
            // refreshes keep the old list visible until the new data arrives.
            if (!ViewModel.HasLoadedEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.llRecentEventsContainerLoader).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.llRecentEventsContainer).Visibility = ViewStates.Gone;
                });
            }

            // Loading runs off the UI thread, and only the view updates are posted back.
            ThreadPool.QueueUserWorkItem((w) =>
            {
                ViewModel.LoadRecentEvents();
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById<TextView>(Resource.Id.txtWarningUnsent).Text = ViewModel.UnsentEventsMessage;

                    var recentEventsListView = view.FindViewById<ListView>(Resource.Id.lvRecentEvents);

                    // The adapter and the click handler are created once. Later binds only swap
                    // the data, so the handler is never subscribed twice.
                    if (_adapter == null)
                    {
                        _adapter = new RecentTagListAdapter(_activity, ViewModel.RecentEvents, true);
                        recentEventsListView.Adapter = _adapter;
                        recentEventsListView.ItemClick += RecentEvent_ItemClick;
                    }
                    else
                    {
                        _adapter.SetData(ViewModel.RecentEvents);
                    }

                    view.FindViewById(Resource.Id.llRecentEventsContainerLoader).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.llRecentEventsContainer).Visibility = ViewStates.Visible;
                });
            });
        }

        private void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
                return;
            else
                Transitioning = true;

            var listView = view.FindViewById<ListView>(Resource.Id.lvRecentEvents);
            var recentEvent = (listView.Adapter as RecentTagListAdapter)[e.Position];

            // An event opens for editing only when it is editable and the EditUnsentEvents feature
            // is enabled. The edit screen is told through the IsEditingUnsent extra.
            if (recentEvent.Status.IsEditable())
            {
                if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Tag, "Edit unsent event");
                    ViewModel.BeginEditEvent(recentEvent);
                    var intent = new Intent(_activity, typeof(TagEventSummaryActivity));
                    intent.PutExtra("IsEditingUnsent", true);
                    StartActivity(intent);
                    return;
                }
            }

            // No screen was opened, so the flag is cleared to allow further taps.
            Transitioning = false;
        }
    }
}
