/*
 * Shows one recent activity's event data as a searchable list, with a header for its type, primary
 * text, actioned time and source icon. Initialise subscribes to the view model's ItemsChanged and
 * the search box, then Bind queues the load on a thread-pool thread and shows the loading text
 * while nothing has loaded. Every ItemsChanged callback is moved onto the UI thread, where the
 * list adapter is built on the first call and refilled on later calls. Search text is passed to
 * the view model's FilterText and Filter on each change.
 */
using System.Threading;
using Android.App;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Event view", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class RecentActivityEventDataActivity : WorkflowStepBaseActivity
    {
        public RecentActivityEventDataViewModel ViewModel { get; set; }
        private RecentActivityEventDataListAdapter _recentActivityEventDataAdapter;

        protected RecyclerView ActivityDataList => FindViewById<RecyclerView>(Resource.Id.activityEventView_ActivityDataList);
        protected EditText SearchBox => FindViewById<EditText>(Resource.Id.searchEditText);

        private TextView _activityTypeText => FindViewById<TextView>(Resource.Id.activityEventView_ActivityType);
        private TextView _activityPrimaryText => FindViewById<TextView>(Resource.Id.organisationIdentifier);
        private TextView _activityActionedText => FindViewById<TextView>(Resource.Id.activityEventView_ActionedTime);
        private ImageView _sourceIcon => FindViewById<ImageView>(Resource.Id.activityEventView_SourceIcon);
        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => false;

        public RecentActivityEventDataActivity() : base(Resource.Layout.activity_recent_activity_event_data)
        {
        }

        protected override void Initialise()
        {
            FindViewById<Button>(Resource.Id.appbarimage_image_HistoryButton).Visibility = ViewStates.Invisible;
            // Subscribing here, before Bind queues the load, means a notification from a fast
            // background load cannot arrive before the handler exists.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            ActivityDataList.SetLayoutManager(new LinearLayoutManager(this));
            ActivityDataList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));

            SearchBox.TextChanged += Search_TextChanged;

            // The two nested small tags render the hint smaller than the search box's normal text
            // size.
            SearchBox.HintFormatted = Html.FromHtml("<small><small> Search animals </small></small>");
            FindViewById<TextView>(Resource.Id.activityEventView_NoData_NoActivities).Text = ViewModel.NoAnimalsText;

            Bind();
        }
        private void ViewModel_ItemsChanged(bool dataUpdated)
        {
            // ItemsChanged may be raised from the thread-pool load started in Bind, so all view
            // changes are moved onto the UI thread.
            SafeRunOnUiThread(() =>
            {
                // Only the first call creates and attaches the adapter. The list and empty-message
                // visibilities are set only on later calls, so on the first call they keep their
                // layout states.
                if (_recentActivityEventDataAdapter == null)
                {
                    _recentActivityEventDataAdapter = new RecentActivityEventDataListAdapter(this, ViewModel.RecentActivityEventDataModels, showAnimalInfo: ViewModel.ActivityType);
                    ActivityDataList.SetAdapter(_recentActivityEventDataAdapter);
                }
                else
                {
                    _recentActivityEventDataAdapter.SetData(ViewModel.RecentActivityEventDataModels);
                    // The list and the empty message are exclusive: with 3 models the list shows
                    // and the message is gone, and with 0 models the reverse.
                    FindViewById(Resource.Id.activityEventView_ActivityDataList).Visibility = (ViewModel.RecentActivityEventDataModels.Count > 0) ? ViewStates.Visible : ViewStates.Gone;
                    FindViewById(Resource.Id.activityEventView_NoData_NoActivities).Visibility = (ViewModel.RecentActivityEventDataModels.Count == 0) ? ViewStates.Visible : ViewStates.Gone;
                }

                // Any completed load hides the loading text and shows the header, undoing what
                // Bind set while the data was pending.
                FindViewById(Resource.Id.activityEventView_LoadingInformation_Text).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.recentActivityEventView_DataHeader).Visibility = ViewStates.Visible;

                _activityTypeText.Text = ViewModel.ActivityTypeText;
                _activityPrimaryText.Text = ViewModel.PrimaryText;
                _activityActionedText.Text = ViewModel.ActionedTimeText;
                _sourceIcon.SetImageDrawable(GetSourceImage(ViewModel.RecentActivitySource));
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            EnableInteraction();
        }

        protected override void RecordScreenView(string section, string name)
        {
            // The section is always RecentActivity, and the screen name joins the title and
            // activity type text with an underscore. For example, "Events" and "Weighing" give
            // "Events_Weighing".
            var viewSection = HoldingPenTab.RecentActivity;
            TroubleshootingSupportService.Instance.RecordScreenView(viewSection.Description() ?? "", screenName: ViewModel.Title + "_" + ViewModel.ActivityTypeText, screen: this);
        }

        protected override void OnPause()
        {
            // The keyboard is hidden before base.OnPause runs so it does not stay open after the
            // screen is left.
            HideKeyboard(SearchBox);
            base.OnPause();
        }

        private void Bind()
        {
            // The load runs off the UI thread so that the screen is not blocked. Its results reach
            // the screen only through ItemsChanged.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadBackgroundRecentActivities(false);
            });

            SafeRunOnUiThread(() =>
            {
                // The loading text appears only if the view model has not yet reported loaded
                // events when this runs.
                if (!ViewModel.HasLoadedRecentActivityEvents)
                {
                    FindViewById(Resource.Id.activityEventView_LoadingInformation_Text).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.recentActivityEventView_DataHeader).Visibility = ViewStates.Gone;
                }
            });
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change filters again, so every keystroke starts a new filter.
            ViewModel.FilterText = SearchBox.Text;
            ViewModel.Filter();
        }

        private Drawable GetSourceImage(RecentActivitySource recentActivitySource)
        {
            // Mobile and Protrack each map to their own drawable, and any other source value falls
            // through to the default image.
            switch (recentActivitySource)
            {
                case RecentActivitySource.Mobile:
                    return Resources.GetDrawable(Resource.Drawable.img_taggingMode);
                case RecentActivitySource.Protrack:
                    return Resources.GetDrawable(Resource.Drawable.img_taggingModeWand);
                default:
                    return Resources.GetDrawable(Resource.Drawable.img_configScreen);
            }
        }
    }
}
