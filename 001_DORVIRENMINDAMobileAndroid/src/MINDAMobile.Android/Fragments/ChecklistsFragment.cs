/*
 * Shows the checklists section: a create button, a search box and a list of checklists for the
 * current herd. Bind starts a thread-pool load in the view model. The view model's ItemsChanged
 * event then drives UpdateList, which moves onto the UI thread to build or refresh the adapter and
 * swap the loading panel for the list. OnResume subscribes to the download service's
 * RefreshSuccess and OnPause unsubscribes, so refreshes only rebind while the fragment is showing.
 * The inherited Transitioning flag is set on navigation and cleared in OnResume, so a double tap
 * cannot start two activities.
 */
using AndroidX.RecyclerView.Widget;
using System;
using System.Threading;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Checklists")]
    public class ChecklistsFragment : BaseSectionFragment
    {
        private View view;
        private HomeActivity _activity;
        private ChecklistsListAdapter _checklistsAdapter;

        public ChecklistsHomeViewModel ViewModel { get; set; }
        public override MindaSection SectionType => MindaSection.Checklists;

        /// <summary>
        /// Looked up from the inflated view on every access, so these properties only work after
        /// OnCreateView has assigned view.
        /// </summary>
        protected Button CreateAnimalChecklistButton => view.FindViewById<Button>(Resource.Id.create_animal_checklist_button);
        protected RecyclerView ChecklistsList => view.FindViewById<RecyclerView>(Resource.Id.checklists_list);

        protected TextView SearchBox => view.FindViewById<TextView>(Resource.Id.checklists_search);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_checklists_home, container, false);

            // Cached before Initialise because the click handlers and UI-thread callbacks all go
            // through _activity.
            _activity = Activity;
            Initialise();
            return view;
        }

        private void Initialise()
        {
            CreateAnimalChecklistButton.Click += (sender, e) =>
            {
                if (Transitioning)
                    return;
                Transitioning = true;

                var intent = new Intent(_activity, typeof(ChecklistNameActivity));
                _activity.StartActivity(intent);
            };

            SearchBox.TextChanged += Search_TextChanged;
            SearchBox.HintFormatted = Html.FromHtml("<small><small> Search checklists </small></small>");

            // List redraws are driven by this event, not by Bind itself.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            ChecklistsList.SetLayoutManager(new LinearLayoutManager(Activity));
            ChecklistsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(Activity));
        }

        private void ViewModel_ItemsChanged()
        {
            UpdateList();
        }

        private void Search_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Each keystroke replaces the view model's search term and reruns its filter.
            ViewModel.Search = e.Text.ToString();
            ViewModel.Filter();
        }

        protected virtual void DownloadService_RefreshSuccess()
        {
            // RefreshSuccess may be raised off the UI thread, so Bind is posted to it.
            Activity.SafeRunOnUiThread(() =>
            {
                Bind();
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            Transitioning = false;
            // Setting the text raises TextChanged, so the view model's search is cleared before
            // Bind reloads.
            SearchBox.Text = string.Empty;
            Bind();

            // Paired with the removal in OnPause, so the handler is attached at most once per
            // resume.
            MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;

            // Download this herd's outstanding checklists, if needed
            DownloadChecklistsIfNeeded();
        }

        private void DownloadChecklistsIfNeeded()
        {
            // The herd check and download run off the UI thread. Activity is checked again after
            // the await because the fragment may have been detached meanwhile; Bind then reloads
            // so downloaded checklists appear.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                if (Activity.Session.CurrentHerd?.AnimalGroupBPNumber != null && ViewModel.ShouldDownloadChecklists(Activity.Session.CurrentHerd.AnimalGroupBPNumber)) {
                    await MindaApplication.DownloadService.DownloadJustChecklistsAsync(Activity.Session.CurrentHerd.AnimalGroupBPNumber);
                    if (Activity != null) {
                        Activity.SafeRunOnUiThread(() => Bind());
                    }
                }
            });
        }

        public override void OnPause()
        {
            MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;

            // CurrentFocus is null when no view has focus, and then there is no window token to
            // hide the keyboard from.
            if (_activity.CurrentFocus != null)
                HideKeyboard(_activity.CurrentFocus);
            base.OnPause();
        }

        public override void Bind()
        {
            // The loading panel is shown only until the first load completes; later Binds reload
            // in the background while the current list stays visible.
            if (!ViewModel.HasLoadedChecklists)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.loading_checklists_container).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.checklists_list_container).Visibility = ViewStates.Gone;
                });
            }

            // Results reach the screen only through ItemsChanged and UpdateList, not through this
            // call.
            ThreadPool.QueueUserWorkItem((w) => { ViewModel.LoadChecklists(); });
        }

        private void Checklists_ItemClicked(ChecklistModel selectedChecklist)
        {
            if (Transitioning) {
                return;
            }

            Transitioning = true;

            // The selection is stored in the view model before the next activity starts. Completed
            // checklists open the completed-view screen; all others open the animals screen.
            ViewModel.ViewChecklist(selectedChecklist);

            Intent intent;
            if (selectedChecklist.Completed) {
                intent = new Intent(_activity, typeof(ViewCompletedChecklistActivity));
                _activity.StartActivity(intent);
            } else {
                intent = new Intent(_activity, typeof(UseChecklistAnimalsActivity));
                _activity.StartActivity(intent);
            }
        }

        private void UpdateList()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                view.FindViewById<TextView>(Resource.Id.checklists_downloaded_message).Text = ViewModel.ChecklistsDownloadedMessage;
                UpdateUploadedLabel();

                // The adapter is created on the first update only, so the click callback and the
                // delete action are wired once; later updates just pass new data.
                if (_checklistsAdapter == null) {
                    _checklistsAdapter = new ChecklistsListAdapter(_activity, ViewModel.FilteredChecklistsModels, Checklists_ItemClicked, () => ViewModel.EmptySectionMessage);
                    // Deleting asks for confirmation first. On confirm it logs the event, removes
                    // the checklist by Id, and refreshes the adapter and the unsent label
                    // directly, without waiting for a reload.
                    _checklistsAdapter.DeleteAction = model => {
                        DialogContentHelper.Build(ViewModel.GetRemoveChecklistDialog(model.Item.Name), Activity, (s, e) => {
                            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Deleted checklist", model.Item.Name);
                            ViewModel.RemoveChecklist(model.Item.Id);
                            _checklistsAdapter.SetData(ViewModel.FilteredChecklistsModels);
                            UpdateUploadedLabel();
                        }).Show();
                    };
                    ChecklistsList.SetAdapter(_checklistsAdapter);
                } else {
                    _checklistsAdapter.SetData(ViewModel.FilteredChecklistsModels);
                }

                view.FindViewById(Resource.Id.loading_checklists_container).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.checklists_list_container).Visibility = ViewStates.Visible;
            });
        }

        private void UpdateUploadedLabel() {
            view.FindViewById<TextView>(Resource.Id.checklists_uploaded_message).Text = ViewModel.UnsentChecklistsMessage;
            // The unsent message is hidden entirely when the herd has no checklists.
            view.FindViewById<TextView>(Resource.Id.checklists_uploaded_message).Visibility = ViewModel.HasAnyChecklists ? ViewStates.Visible : ViewStates.Gone;
        }

        public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
        {
            // The view parameter shadows the field and only supplies the window token; the input
            // manager comes from the fragment's Activity.
            var inputMethodManager = Activity.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, flags);
        }
    }
}
