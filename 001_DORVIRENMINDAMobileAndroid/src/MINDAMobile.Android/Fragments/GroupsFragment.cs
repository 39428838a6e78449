/*
 * Shows the groups section: buttons to create a pick-your-own group and to manage groups, a search
 * box and a list of groups. Bind shows a loading panel until the first load, then loads groups on
 * a background thread. The view model's ItemsChanged event drives UpdateList, which builds the
 * adapter once and afterwards only passes new data to it. OnResume clears the search, rebinds,
 * subscribes to RefreshSuccess and may download the herd's groups; OnPause unsubscribes and hides
 * the keyboard. The Transitioning flag blocks repeat navigation until the next resume.
 */
using AndroidX.RecyclerView.Widget;
using System;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Groups")]
    public class GroupsFragment : BaseSectionFragment
    {
        private View view;
        private HomeActivity _activity;
        private GroupsListAdapter _groupsAdapter;

        public GroupsHomeViewModel ViewModel { get; set; }
        public override MindaSection SectionType => MindaSection.Groups;

        /// <summary>
        /// Looked up from view on every access, so these properties are only usable after
        /// OnCreateView.
        /// </summary>
        protected Button CreateGroupButton => view.FindViewById<Button>(Resource.Id.create_group_button);
        protected Button ManageGroupsButton => view.FindViewById<Button>(Resource.Id.manageGroupsButton);
        protected RecyclerView GroupsList => view.FindViewById<RecyclerView>(Resource.Id.groups_list);

        protected TextView SearchBox => view.FindViewById<TextView>(Resource.Id.groups_search);

        public override View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_groups_home, container, false);

            _activity = Activity;
            Initialise();
            return view;
        }

        private void Initialise()
        {
            // The HTML renders a smaller "Create" on its own line above "PYO group".
            CreateGroupButton.SetText(Html.FromHtml("<small><small>Create<br/></small></small>PYO group"), TextView.BufferType.Normal);
            CreateGroupButton.Click += (sender, e) =>
            {
                if (Transitioning)
                    return;
                Transitioning = true;

                var intent = new Intent(_activity, typeof(GroupNameActivity));
                _activity.StartActivity(intent);
            };

            ManageGroupsButton.SetText(Html.FromHtml("Manage groups"), TextView.BufferType.Normal);
            ManageGroupsButton.Click += (sender, e) =>
            {
                if (Transitioning)
                    return;
                Transitioning = true;

                var intent = new Intent(_activity, typeof(ManageGroupsActivity));
                _activity.StartActivity(intent);
            };

            SearchBox.TextChanged += Search_TextChanged;
            SearchBox.HintFormatted = Html.FromHtml("<small><small> Search groups </small></small>");

            // List redraws happen through this event rather than directly in Bind.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            GroupsList.SetLayoutManager(new LinearLayoutManager(Activity));
            GroupsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(Activity));
        }

        private void ViewModel_ItemsChanged()
        {
            UpdateList();
        }

        private void Search_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Each text change replaces the search term and refilters in the view model.
            ViewModel.Search = e.Text.ToString();
            ViewModel.Filter();
        }

        protected virtual void DownloadService_RefreshSuccess()
        {
            // Posted to the UI thread because the refresh event may come from a background thread.
            Activity.SafeRunOnUiThread(() =>
            {
                Bind();
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            Transitioning = false;
            // Setting the text raises TextChanged, which clears the view model's search before
            // Bind reloads.
            SearchBox.Text = string.Empty;
            Bind();

            // Removed again in OnPause, so the handler stays attached only while the fragment is
            // resumed.
            MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;

            // Download this herd's outstanding groups, if needed
            DownloadGroupsIfNeeded();
        }

        private void DownloadGroupsIfNeeded()
        {
            // After the awaited download, Activity is checked again because the fragment may have
            // been detached; Bind then reloads so the new groups show.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                if (Activity.Session.CurrentHerd?.AnimalGroupBPNumber != null && ViewModel.ShouldDownloadGroups(Activity.Session.CurrentHerd.AnimalGroupBPNumber)) {
                    await MindaApplication.DownloadService.DownloadJustGroupsAsync(Activity.Session.CurrentHerd.AnimalGroupBPNumber);
                    if (Activity != null) {
                        Activity.SafeRunOnUiThread(() => Bind());
                    }
                }
            });
        }

        public override void OnPause()
        {
            MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;

            if (_activity.CurrentFocus != null)
                HideKeyboard(_activity.CurrentFocus);
            base.OnPause();
        }

        public override void Bind()
        {
            // On later Binds the current list stays visible while the reload runs.
            if (!ViewModel.HasLoadedGroups)
            {
				_activity.SafeRunOnUiThread(() =>
				{
					view.FindViewById(Resource.Id.loading_groups_container).Visibility = ViewStates.Visible;
					view.FindViewById(Resource.Id.groups_list_container).Visibility = ViewStates.Gone;
				});
            }

            // The loaded groups reach the screen through ItemsChanged and UpdateList.
            ThreadHelper.RunOnBackgroundThread(() => { ViewModel.LoadGroups(); });
        }

        private void Groups_ItemClicked(GroupModel selectedGroup)
        {
            // Groups not marked Interested are ignored before Transitioning is set, so tapping one
            // does not block later navigation.
            if (!selectedGroup.Interested)
                return;
            if (Transitioning)
                return;
            Transitioning = true;

            // Pick-your-own groups open for editing and other types for viewing; both paths then
            // use the same activity.
            if (selectedGroup.Type == SetType.PickYourOwn) {
                ViewModel.EditGroup(selectedGroup);
            } else {
                ViewModel.ViewGroup(selectedGroup);
            }

            var intent = new Intent(_activity, typeof(GroupAnimalsActivity));
            _activity.StartActivity(intent);
        }

        private void UpdateList()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                view.FindViewById<TextView>(Resource.Id.groups_downloaded_message).Text = ViewModel.GroupsDownloadedMessage;
                view.FindViewById<TextView>(Resource.Id.groups_uploaded_message).Text = ViewModel.UnsentGroupsMessage;
                // Read once so the same list is used whether the adapter is created or updated.
                var filteredGroupsModels = ViewModel.FilteredGroupsModels;

                // Created on the first update only, so the click callback is attached once.
                if (_groupsAdapter == null) {
                    _groupsAdapter = new GroupsListAdapter(_activity, filteredGroupsModels, Groups_ItemClicked, () => ViewModel.EmptySectionMessage);
                    GroupsList.SetAdapter(_groupsAdapter);
                } else {
                    _groupsAdapter.SetData(filteredGroupsModels);
                }

                view.FindViewById(Resource.Id.loading_groups_container).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.groups_list_container).Visibility = ViewStates.Visible;
            });
        }

        public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
        {
            // The view parameter shadows the field and only supplies the window token.
            var inputMethodManager = Activity.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, flags);
        }
    }
}
