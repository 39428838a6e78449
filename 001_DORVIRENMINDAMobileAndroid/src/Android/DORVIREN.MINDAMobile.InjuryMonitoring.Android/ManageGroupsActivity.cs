/*
 * Shows a searchable list of groups the user can mark as of interest, driven by
 * ManageGroupsViewModel. OnResume calls Bind, which shows a progress bar if groups are not loaded
 * yet and runs LoadGroups on a thread-pool thread. The view model's ItemsChanged event then
 * refreshes the list on the UI thread, creating the adapter the first time there are groups and
 * refreshing it afterwards. Typing in the search box sets the view model's Search text and calls
 * Filter. Toggling a row's switch flips that group's Interested flag and saves it. Done, Back and
 * the home banner each leave the screen.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Manage groups",
              ConfigurationChanges = ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]           
    public class ManageGroupsActivity : MindaNoTitleBaseActivity
    {
        public ManageGroupsViewModel ViewModel { get; set; }
        /// <summary>
        /// Created lazily the first time the filtered result is non-empty, then reused for later
        /// updates.
        /// </summary>
        private ManageGroupsListAdapter _groupsAdapter;
        private ListView _groupsList;
        private TextView _noGroupsMessage;
        private TextView _searchBox;
		public Button Back { get; private set; }
        public Button Done { get; private set; }

        /// <summary>
        /// These three banner properties look the view up on each access instead of caching it.
        /// </summary>
        protected LinearLayout HomeNavigationBanner
        {
            get { return FindViewById<LinearLayout>(Resource.Id.homeNavigationBanner); }
        }
        protected Button HomeNavigationButton
        {
            get { return FindViewById<Button>(Resource.Id.homeNavigationButton); }
        }
        protected TextView HomeNavigationText
        {
            get { return FindViewById<TextView>(Resource.Id.homeNavigationText); }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

		    SetContentView(Resource.Layout.ManageGroupsLayout);

            FindViewById<TextView>(Resource.Id.titleTextView).Text = "Manage groups";
		    // The shared title bar's back button and lock are hidden, and this layout's own Back
		    // and Done buttons are used instead.
		    FindViewById<Button>(Resource.Id.backButton).Visibility = ViewStates.Gone;
		    FindViewById(Resource.Id.MindaTopLock).Visibility = ViewStates.Gone;

			Back = FindViewById<Button>(Resource.Id.back);
            Done = FindViewById<Button>(Resource.Id.doneButton);
		    Done.Visibility = ViewStates.Visible;
		    Done.Text = "Done";
            // Done and Back share one handler, so both record the analytics finish event before
            // closing.
            Done.Click += DoneBack_Click;
			Back.Click += DoneBack_Click;

			_searchBox = FindViewById<TextView>(Resource.Id.groupSearchTextBox);
            _searchBox.TextChanged += Search_TextChanged;
            _searchBox.HintFormatted = Html.FromHtml("<small><small> Search groups </small></small>");

		    ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            _groupsList = FindViewById<ListView>(Resource.Id.groupsListView);
            // Scrolling the list hides the soft keyboard so it does not cover the rows.
            _groupsList.ScrollStateChanged += (s, e) =>
            {
                HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            };

            _noGroupsMessage = FindViewById<TextView>(Resource.Id.noGroupsText);

            HomeNavigationBanner.Visibility = ViewStates.Visible;

            HomeNavigationButton.Click += HomeNavigation_Click;
            HomeNavigationText.Enabled = true;
            HomeNavigationText.Click += HomeNavigation_Click;
        }

        void HomeNavigation_Click(object sender, EventArgs e)
        {
            // Repeated taps are ignored once interaction has been disabled by the first one.
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();
            Settings.PreviousSection = MindaSection.Lookup;
            Settings.CurrentSection = MindaSection.Lookup;
            ChangingActivity = true;
            var homeScreen = new Intent(ApplicationContext, typeof(HomeActivity));
            // ClearTop together with SingleTop brings an existing HomeActivity to the front and
            // removes the activities above it, instead of stacking a new copy.
            homeScreen.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(homeScreen);
        }

	    void Search_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Every text change updates Search and re-filters straight away on the UI thread.
            this.ViewModel.Search = e.Text.ToString();
            this.ViewModel.Filter();
        }

        private void ViewModel_ItemsChanged()
        {
            // ItemsChanged can fire from the thread-pool load started in Bind, so all view updates
            // are marshalled to the UI thread.
            SafeRunOnUiThread(() =>
            {
                if (ViewModel.FilteredGroups.Any())
                {
                    _groupsList.Visibility = ViewStates.Visible;
                    _noGroupsMessage.Visibility = ViewStates.Gone;

                    if (_groupsAdapter == null)
                    {
                        // The adapter receives a delegate returning ViewModel.FilteredGroups, not
                        // the collection itself.
                        _groupsAdapter = new ManageGroupsListAdapter(this, () => ViewModel.FilteredGroups);

                        _groupsAdapter.CommandInvoked += (sender, e) =>
                        {
                            if (e.Command == ManageGroupsListAdapter.SwitchCommand)
                            {
                                var group = e.Item;
                                // The flag is flipped on the list item in place. The change is
                                // then logged and the whole interested set is saved.
                                group.Interested = !group.Interested;
                                ViewModel.AnalyticsInterestChanged(group);
                                ViewModel.SaveInterestedGroups();
                            }
                        };

                        _groupsList.Adapter = _groupsAdapter;
                    }
                    else
                    {
                        _groupsAdapter.SetData();
                    }
                }
                else
                {
                    _groupsList.Visibility = ViewStates.Gone;
                    _noGroupsMessage.Visibility = ViewStates.Visible;
                    _noGroupsMessage.Text = ViewModel.NoGroupsText;
                }

                // The progress bar is hidden and the list background shown in both branches,
                // including when there are no groups.
                FindViewById(Resource.Id.groupProgressBar).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.groupListBackground).Visibility = ViewStates.Visible;
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Bind runs on every resume, so groups are reloaded each time the screen comes back.
            Bind();
        }

        protected override void OnPause()
        {
            HideKeyboard(CurrentFocus, HideSoftInputFlags.None);
            base.OnPause();
        }

        public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
        {
            // CurrentFocus can be null when no view has focus, and then there is no window token
            // to hide the keyboard from.
            if (view == null) return;
            (GetSystemService(InputMethodService) as InputMethodManager).HideSoftInputFromWindow(view.WindowToken, flags);
        }

        public void Bind()
        {
            // The spinner appears only before the first successful load. Later reloads keep the
            // current list on screen.
            if (!ViewModel.HasLoadedGroups)
            {
                SafeRunOnUiThread(() =>
                {
                    FindViewById(Resource.Id.groupProgressBar).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.groupListBackground).Visibility = ViewStates.Gone;
                });                
            }

            // LoadGroups runs off the UI thread. Its results reach the screen only through the
            // ItemsChanged handler.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadGroups();
            });
        }

        void DoneBack_Click(object sender, EventArgs e)
        {
            ViewModel.AnalyticsManageFinished();
			Finish();
        }
    }
}
