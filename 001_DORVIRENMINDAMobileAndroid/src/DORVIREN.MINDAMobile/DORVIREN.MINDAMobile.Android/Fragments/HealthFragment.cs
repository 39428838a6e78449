/*
 * Shows a four-tab health screen (to-do actions, recent events, milk withholding, meat
 * withholding) and keeps the current tab's content up to date. Resume, tab changes and Bind all go
 * through LoadHealthLists, which may show a spinner, runs the current tab's view-model load on a
 * thread-pool thread, then binds the result on the UI thread. The two withholding lists are
 * RecyclerViews that are filled when their view models raise ItemsChanged. Their scroll position
 * is then restored from a saved index and offset, or moved to the view model's today position,
 * according to flags set by searches, animal lookups and the dry-cow switch. ViewModel, both
 * withholding tab view models and Settings must be assigned before the view is created, because
 * Initialise, InitialiseTabs and RecordScreenView read them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    /// <summary>
    /// Every member that reads Host.CurrentTab assumes InitialiseTabs has already run, so none of
    /// them can be used before OnCreateView.
    /// </summary>
    public class HealthFragment : BaseSectionWithWandBannerFragment
    {
        /// <summary>
        /// Assigned in InitialiseTabs, so it is null until the view has been created.
        /// </summary>
        public TabHost Host;
        public const int TODO_TAB = 0;
        public const int RECENT_EVENTS_TAB = 1;

        /// <summary>
        /// Both flags start true, so the first populated render of each withholding list jumps to
        /// today's row. The Update methods clear them after every render.
        /// </summary>
        private bool _shouldMilkListScrollToToday = true;
        private bool _shouldMeatListScrollToToday = true;

        public HealthHomeViewModel ViewModel { get; set; }
        /// <summary>
        /// Looked up through FindViewById on each access, so it always refers to the button in the
        /// current inflated view.
        /// </summary>
        public Button RecordButton { get { return _fragmentView.FindViewById<Button>(Resource.Id.healthRecordButton); } }

        public ApplicationSession Session => IoC.Get<ApplicationSession>();
        public ApplicationSettings Settings { get; set; }

        public override MindaSection SectionType => MindaSection.Health;

        protected override bool ShowWandStatusBanner
        {
            get
            {
                // Visible only on the withholding tabs, which are the tabs where an EID scan fills
                // the search box.
                return Host.CurrentTab == (int)HealthTab.MilkWithholding || Host.CurrentTab == (int)HealthTab.MeatWithholding;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // attachToRoot is false because the framework attaches the returned view to the
            // container itself.
            _fragmentView = inflater.Inflate(Resource.Layout.FragmentHealthTabHost, container, false);

            Initialise();

            return _fragmentView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Turns interaction back on after LookupAnimal turned it off before opening an animal,
            // so rows can be tapped again after returning.
            _activity.EnableFragmentInteraction();

            // These subscriptions are removed in OnPause, so the handlers are attached only while
            // the fragment is resumed. The two sets must stay matched, or handlers would stack up
            // across resumes.
            MilkSearchBox.TextChanged += MilkSearch_TextChanged;
            MeatSearchBox.TextChanged += MeatSearch_TextChanged;
            MindaApplication.DownloadService.RefreshSuccess += RefreshLastDownloaded;

            // Reloads the current tab on every resume, including each return from an activity this
            // fragment started.
            LoadHealthLists();
        }

        /// <summary>
        /// Handles DownloadService.RefreshSuccess for the withholding tabs only. It updates the
        /// last-downloaded label and queues the animal reload on the thread pool. The list is
        /// redrawn only when the view model raises ItemsChanged.
        /// </summary>
        private void RefreshLastDownloaded()
        {
            switch ((HealthTab)Host.CurrentTab)
            {
                case HealthTab.MilkWithholding:
                    _fragmentView.FindViewById<TextView>(Resource.Id.milkWithholdingLastDownloaded).Text = MilkWithholdingTabViewModel.LastDownloadedMessage;

                    ThreadPool.QueueUserWorkItem(w =>
                    {
                        MilkWithholdingTabViewModel.LoadMilkWithholdingAnimals();
                    });
                    break;
                case HealthTab.MeatWithholding:
                    _fragmentView.FindViewById<TextView>(Resource.Id.meatWithholdingLastDownloaded).Text = MeatWithholdingTabViewModel.LastDownloadedMessage;

                    ThreadPool.QueueUserWorkItem(w =>
                    {
                        MeatWithholdingTabViewModel.LoadMeatWithholdingAnimals();
                    });
                    break;
            }
        }

        public override void OnPause()
        {
            // Handlers are detached before base.OnPause. Only the milk debouncer is cancelled, and
            // it is the one that DryCowSwitch_CheckedChange starts.
            MindaApplication.DownloadService.RefreshSuccess -= RefreshLastDownloaded;
            MilkSearchBox.TextChanged -= MilkSearch_TextChanged;
            MeatSearchBox.TextChanged -= MeatSearch_TextChanged;
            MilkWithholdingTabViewModel.CancelDebouncer();

            base.OnPause();
        }

        /// <summary>
        /// Wires click handlers and gives each list adapter the view model's current collection,
        /// then builds the tabs last. Host is assigned only in InitialiseTabs, and the
        /// record-button handler reads it only when the button is clicked.
        /// </summary>
        private void Initialise()
        {
            RecordButton.Click += (sender, e) =>
            {
                // Ignored on the withholding tabs, where the Bind methods hide the button, and
                // while a transition is in progress. Setting Transitioning stops a double tap from
                // opening two chooser activities.
                if (Transitioning || Host.CurrentTab == (int)HealthTab.MilkWithholding || Host.CurrentTab == (int)HealthTab.MeatWithholding)
                {
                    return;
                }
                Transitioning = true;

                // The view model is prepared before the chooser activity opens.
                ViewModel.StartHealthEvent();

                var intent = new Intent(_activity, typeof(HealthChooseAnimalActivity));
                _activity.StartActivity(intent);
            };

            _fragmentView.FindViewById<ListView>(Resource.Id.healthRecentEventsListView).ItemClick += recents_ItemClick;
            _fragmentView.FindViewById<ListView>(Resource.Id.healthActionsListView).ItemClick += actions_ItemClick;
            // Tapping the empty-list placeholder closes the soft keyboard that the search box may
            // have opened.
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData).Click += MeatWithholdingContainer_Click;
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData).Click += MilkWithholdingContainer_Click;

            var actionList = _fragmentView.FindViewById<ListView>(Resource.Id.healthActionsListView);
            actionList.Adapter = new HealthActionAdapter(_activity, ViewModel.UpcomingActions);

            var recentList = _fragmentView.FindViewById<ListView>(Resource.Id.healthRecentEventsListView);
            recentList.Adapter = new RecentHealthEventsAdapter(_activity, ViewModel.RecentEvents);

            MilkWithholdingList.SetLayoutManager(new LinearLayoutManager(_activity));
            // The scroll listener hides the keyboard while the list scrolls.
            MilkWithholdingList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(_activity));

            MeatWithholdingList.SetLayoutManager(new LinearLayoutManager(_activity));
            MeatWithholdingList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(_activity));

            InitialiseTabs();
        }

        private void MilkWithholdingContainer_Click(object sender, EventArgs e)
        {
            HideKeyboard(_fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData), 0);
        }

        private void MeatWithholdingContainer_Click(object sender, EventArgs e)
        {
            HideKeyboard(_fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData), 0);
        }

        /// <summary>
        /// On the withholding tabs this refreshes only the last-downloaded text, because list
        /// content arrives through ItemsChanged. Any other tab gets a full reload.
        /// </summary>
        public override void Bind()
        {
            switch ((HealthTab)Host.CurrentTab)
            {
                case HealthTab.MilkWithholding:
                    _activity.SafeRunOnUiThread(() =>
                    {
                        _fragmentView.FindViewById<TextView>(Resource.Id.milkWithholdingLastDownloaded).Text = MilkWithholdingTabViewModel.LastDownloadedMessage;
                    });
                    break;
                case HealthTab.MeatWithholding:
                    _activity.SafeRunOnUiThread(() =>
                    {
                        _fragmentView.FindViewById<TextView>(Resource.Id.meatWithholdingLastDownloaded).Text = MeatWithholdingTabViewModel.LastDownloadedMessage;
                    });
                    break;
                default:
                    LoadHealthLists();
                    break;
            }
        }

        /// <summary>
        /// The general spinner is shown only when the current tab has never loaded. For example, on
        /// the To-do tab with HasLoadedActions true, no spinner appears, but the load still runs
        /// and the existing rows stay visible until they are rebound.
        /// </summary>
        public void LoadHealthLists()
        {
            if ((Host.CurrentTab == (int)HealthTab.ToDo && !ViewModel.HasLoadedActions)
              || (Host.CurrentTab == (int)HealthTab.RecentEvents && !ViewModel.HasLoadedEvents))
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    _fragmentView.FindViewById(Resource.Id.healthRecordHealthListSpinner).Visibility = ViewStates.Visible;
                });
            }

            // The withholding tabs use their own spinners, which hide the list views until
            // UpdateMilkWithholdingList or UpdateMeatWithholdingList runs.
            if (Host.CurrentTab == (int)HealthTab.MilkWithholding && !MilkWithholdingTabViewModel.HasLoadedAnimals)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    ShowMilkListLoadingSpinner();
                });
            }

            if (Host.CurrentTab == (int)HealthTab.MeatWithholding && !MeatWithholdingTabViewModel.HasLoadedAnimals)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    ShowMeatListLoadingSpinner();
                });
            }

            // The worker reads Host.CurrentTab again, both before loading and before binding. Each
            // read uses whichever tab is current at that moment.
            ThreadPool.QueueUserWorkItem(w =>
            {
                switch ((HealthTab)Host.CurrentTab)
                {
                    case HealthTab.ToDo:
                        ViewModel.LoadUpcomingActions();
                        break;
                    case HealthTab.RecentEvents:
                        ViewModel.LoadRecentEvents();
                        break;
                    case HealthTab.MilkWithholding:
                        MilkWithholdingTabViewModel.LoadMilkWithholdingAnimals();
                        break;
                    case HealthTab.MeatWithholding:
                        MeatWithholdingTabViewModel.LoadMeatWithholdingAnimals();
                        break;
                }

                // View changes must happen on the UI thread, so binding is marshalled back after
                // the load has finished.
                _activity.SafeRunOnUiThread(() =>
                {
                    switch ((HealthTab)Host.CurrentTab)
                    {
                        case HealthTab.ToDo:
                            BindToDo();
                            break;
                        case HealthTab.RecentEvents:
                            BindRecentEvents();
                            break;
                        case HealthTab.MilkWithholding:
                            BindMilkWithholding();
                            break;
                        case HealthTab.MeatWithholding:
                            BindMeatWithholding();
                            break;
                    }

                    // The general spinner is hidden after every bind, including on tabs where it
                    // was never shown.
                    _fragmentView.FindViewById(Resource.Id.healthRecordHealthListSpinner).Visibility = ViewStates.Gone;
                });
            });

            // Runs right after the work is queued, without waiting for the load, so the banner
            // reflects the current device name and connection status.
            UpdateBluetoothBanner(_bluetoothService.SelectedDeviceName, _bluetoothService.WandConnectionStatus);
        }

        /// <summary>
        /// The cast expects the RecentHealthEventsAdapter set in Initialise. The adapter receives
        /// the view model's latest collection.
        /// </summary>
        private void BindRecentEvents()
        {
            RecordButton.Visibility = ViewStates.Visible;
            RecordButton.Text = ViewModel.CreateRecordText;

            var recentList = _fragmentView.FindViewById<ListView>(Resource.Id.healthRecentEventsListView);
            var recentAdapter = recentList.Adapter as RecentHealthEventsAdapter;
            recentAdapter.SetData(ViewModel.RecentEvents);
            _fragmentView.FindViewById<TextView>(Resource.Id.healthUnsentRecentEvents).Text = ViewModel.UnsentEventsMessage;
        }

        private void BindToDo()
        {
            // The record button is shown on the to-do and recent-events tabs and hidden on the
            // withholding tabs.
            RecordButton.Visibility = ViewStates.Visible;
            RecordButton.Text = ViewModel.CreateRecordText;

            var actionList = _fragmentView.FindViewById<ListView>(Resource.Id.healthActionsListView);
            var actionAdapter = actionList.Adapter as HealthActionAdapter;
            actionAdapter.SetData(ViewModel.UpcomingActions);
            _fragmentView.FindViewById<TextView>(Resource.Id.healthActionsDueText).Text = ViewModel.DueTreatmentsMessage;
        }

        /// <summary>
        /// Only labels and the search box are set here. The rows themselves are drawn by
        /// UpdateMilkWithholdingList when ItemsChanged fires.
        /// </summary>
        private void BindMilkWithholding()
        {
            RecordButton.Visibility = ViewStates.Gone;
            _fragmentView.FindViewById<TextView>(Resource.Id.milkWithholdingStatus).Text = MilkWithholdingTabViewModel.MilkWithholdingLabel;
            _fragmentView.FindViewById<TextView>(Resource.Id.milkWithholdingLastDownloaded).Text = MilkWithholdingTabViewModel.LastDownloadedMessage;

            // Removing the handler before adding it keeps a single subscription, even though
            // OnResume also subscribes and this method can run many times.
            MilkSearchBox.TextChanged -= MilkSearch_TextChanged;
            MilkSearchBox.TextChanged += MilkSearch_TextChanged;
            // The nested small tags shrink the hint text twice.
            MilkSearchBox.HintFormatted = Html.FromHtml("<small><small> Search animals </small></small>");
        }

        /// <summary>
        /// Called on the UI thread from the ItemsChanged handler. The first call builds the adapter
        /// and its row-lookup callback, and later calls only swap the data. The view then chooses
        /// one of three states: empty list, empty search result, or the list itself.
        /// </summary>
        private void UpdateMilkWithholdingList()
        {
            if (_milkWithHoldingAdapter == null)
            {
                _milkWithHoldingAdapter = new MilkWithholdingAdapter(_activity, MilkWithholdingTabViewModel.MilkWithholdingModels);

                _milkWithHoldingAdapter.LookupAction = (GenericListModel<MilkWithholdingAnimalModel> model) =>
                {
                    LookupAnimal(model.Item.AnimalKey);
                };

                MilkWithholdingList.SetAdapter(_milkWithHoldingAdapter);
            }
            else
            {
                _milkWithHoldingAdapter.SetData(MilkWithholdingTabViewModel.MilkWithholdingModels);
            }

            // Lets the dry-cow text button toggle the switch again after
            // DryCowSwitch_CheckedChange locked it.
            _canCheckChange = true;
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingContainer).Visibility = ViewStates.Visible;
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingLoadingAnimalsSpinner).Visibility = ViewStates.Gone;

            if (MilkWithholdingTabViewModel.IsEmptyList)
            {
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingListView).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData).Visibility = ViewStates.Visible;

                var image = _fragmentView.FindViewById<ImageView>(Resource.Id.healthMilkWithholdingNoDataImage);
                image.SetColorFilter(Resources.GetColor(Resource.Color.WHITE));
                image.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.Alert));
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMilkWithholdingNoDataText).Text = MilkWithholdingTabViewModel.EmptyMessage;
            }
            else if (MilkWithholdingTabViewModel.IsEmptySearch)
            {
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMilkWithholdingVisibleAnimals).Text = MilkWithholdingTabViewModel.NoAnimalsInSearchMessage;
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMilkWithholdingVisibleAnimals).Visibility = ViewStates.Visible;
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingListView).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData).Visibility = ViewStates.Gone;
            }
            else
            {
                // The saved last-known position takes priority over today's position. For example,
                // with the list at index 12 and offset -40, typing the first search character
                // saves 12 and -40, and clearing the box later sets the last-known flag, so this
                // render scrolls back to 12 with offset -40.
                var scrollToPosition = 0;
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingListView).Visibility = ViewStates.Visible;
                _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMilkWithholdingVisibleAnimals).Visibility = ViewStates.Gone;

                if (_shouldMilkListScrollToLastKnown)
                {
                    scrollToPosition = _currentMilkWithholdingListScrollPosition;
                }
                else if (_shouldMilkListScrollToToday)
                {
                    scrollToPosition = MilkWithholdingTabViewModel.TodayPosition;
                    _lastMilkOffset = 0;
                }

                // A target of 0 leaves the list where it is instead of scrolling to the top.
                if (scrollToPosition > 0)
                {
                    var layout = MilkWithholdingList.GetLayoutManager() as LinearLayoutManager;
                    layout.ScrollToPositionWithOffset(scrollToPosition, _lastMilkOffset);
                }
            }

            // Both flags are cleared after every render, so only the first update after a trigger
            // moves the list. Later data refreshes keep the user's scroll position.
            _shouldMilkListScrollToToday = false;
            _shouldMilkListScrollToLastKnown = false;
            // Pairs with the IgnoreCheckChange call in InitialiseTabs.
            MilkWithholdingTabViewModel.ListenToCheckChange();
        }

        /// <summary>
        /// The InteractionEnabled check blocks a second lookup until OnResume turns interaction
        /// back on. The current scroll position is saved before the animal view opens.
        /// </summary>
        private void LookupAnimal(int animalKey)
        {
            if (!_activity.InteractionEnabled)
            {
                return;
            }
            _activity.DisableFragmentInteraction();

            if (Host.CurrentTab == (int)HealthTab.MilkWithholding)
            {
                SetCurrentMilkWithholdingListPositon();
                _shouldMilkListScrollToToday = false;
            }
            else if (Host.CurrentTab == (int)HealthTab.MeatWithholding)
            {
                SetCurrentMeatWithholdingListPositon();
                _shouldMeatListScrollToLastKnown = true;

            }

            var intent = new Intent(_activity.ApplicationContext, typeof(ViewAnimalActivity));
            // The key is passed as a string, and the tab index tells the animal view which section
            // it was opened from.
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)Tab.Health);

            // The event text combines the tab's Description attribute and a fixed suffix, for
            // example "Milk withholding: Lookup animal row".
            var tabTitle = ((HealthTab)Host.CurrentTab).Description();
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, $"{tabTitle}: Lookup animal row");
            StartActivity(intent);
        }

        private void SetCurrentMilkWithholdingListPositon()
        {
            // GetChildAt(0) is the first attached row. Its Top is the pixel offset from the list's
            // top edge and is negative when the row is partly scrolled off. When there is no
            // child, as with an empty list, the saved values stay as they were.
            View startView = (MilkWithholdingList.GetLayoutManager() as LinearLayoutManager).GetChildAt(0);
            if (startView != null)
            {
                _lastMilkOffset = startView.Top;
                _currentMilkWithholdingListScrollPosition = (MilkWithholdingList.GetLayoutManager() as LinearLayoutManager).GetPosition(startView);
            }
        }

        private void SetCurrentMeatWithholdingListPositon()
        {
            View startView = (MeatWithholdingList.GetLayoutManager() as LinearLayoutManager).GetChildAt(0);
            if (startView != null)
            {
                _lastMeatOffset = startView.Top;
                _currentMeatWithholdingListScrollPosition = (MeatWithholdingList.GetLayoutManager() as LinearLayoutManager).GetPosition(startView);
            }
        }

        protected EditText MilkSearchBox { get { return _fragmentView.FindViewById<EditText>(Resource.Id.healthMilkWithholdingSearchBox); } }
        protected RecyclerView MilkWithholdingList { get { return _fragmentView.FindViewById<RecyclerView>(Resource.Id.healthMilkWithholdingListView); } }

        private MilkWithholdingAdapter _milkWithHoldingAdapter;
        /// <summary>
        /// Set by EidScanned just before it writes the search text. It is read and cleared by the
        /// next text change in either search box.
        /// </summary>
        private bool _nextChangeIsScan;
        /// <summary>
        /// False from a dry-cow switch change until the next list update, and during that time the
        /// text button cannot toggle the switch.
        /// </summary>
        private bool _canCheckChange;
        private bool _shouldMilkListScrollToLastKnown;
        private int _lastMilkOffset;
        private int _currentMilkWithholdingListScrollPosition;


        /// <summary>
        /// Both controls are looked up on each access, like the other view properties.
        /// </summary>
        private Switch _dryCowSwitch { get { return _fragmentView.FindViewById<Switch>(Resource.Id.healthMilkWithholdingDC303Switch); } }
        private Button _dryCowTextButton { get { return _fragmentView.FindViewById<Button>(Resource.Id.healthMilkWithholdingDC303TextButton); } }

        public MilkWithholdingTabViewModel MilkWithholdingTabViewModel { get; set; }

        /// <summary>
        /// Fires on every edit, including the text set by EidScanned. The position is saved only
        /// when a search starts from an empty filter, and the last-known flag is set only when the
        /// box is cleared after a search.
        /// </summary>
        private void MilkSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(MilkWithholdingTabViewModel.FilterText))
            {
                SetCurrentMilkWithholdingListPositon();
            }

            else if (string.IsNullOrEmpty(MilkSearchBox.Text))
            {
                _shouldMilkListScrollToLastKnown = true;
            }

            _shouldMilkListScrollToToday = false;
            MilkWithholdingTabViewModel.FilterText = MilkSearchBox.Text;
            // The first argument is always false here, and the second passes on whether the change
            // came from a scan.
            MilkWithholdingTabViewModel.Filter(false, _nextChangeIsScan);
            _nextChangeIsScan = false;
        }

        /// <summary>
        /// Mirrors BindMilkWithholding: it sets the labels, keeps a single TextChanged subscription
        /// and sets the reduced hint.
        /// </summary>
        private void BindMeatWithholding()
        {
            RecordButton.Visibility = ViewStates.Gone;
            _fragmentView.FindViewById<TextView>(Resource.Id.meatWithholdingStatus).Text = MeatWithholdingTabViewModel.MeatWithholdingLabel;
            _fragmentView.FindViewById<TextView>(Resource.Id.meatWithholdingLastDownloaded).Text = MeatWithholdingTabViewModel.LastDownloadedMessage;

            MeatSearchBox.TextChanged -= MeatSearch_TextChanged;
            MeatSearchBox.TextChanged += MeatSearch_TextChanged;
            MeatSearchBox.HintFormatted = Html.FromHtml("<small><small> Search animals </small></small>");
        }

        /// <summary>
        /// Same flow as UpdateMilkWithholdingList, but today's position is checked before the
        /// last-known one, and there is no ListenToCheckChange call. It also sets the shared
        /// _canCheckChange flag.
        /// </summary>
        private void UpdateMeatWithholdingList()
        {
            if (_meatWithHoldingAdapter == null)
            {
                _meatWithHoldingAdapter = new MeatWithholdingAdapter(_activity, MeatWithholdingTabViewModel.MeatWithholdingModels);

                _meatWithHoldingAdapter.LookupAction = (GenericListModel<MeatWithholdingAnimalModel> model) =>
                {
                    LookupAnimal(model.Item.AnimalKey);
                };

                MeatWithholdingList.SetAdapter(_meatWithHoldingAdapter);
            }
            else
            {
                _meatWithHoldingAdapter.SetData(MeatWithholdingTabViewModel.MeatWithholdingModels);
            }

            _canCheckChange = true;
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingContainer).Visibility = ViewStates.Visible;
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingLoadingAnimalsSpinner).Visibility = ViewStates.Gone;

            if (MeatWithholdingTabViewModel.IsEmptyList)
            {
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingContainer).Visibility = ViewStates.Visible;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingListView).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData).Visibility = ViewStates.Visible;

                var image = _fragmentView.FindViewById<ImageView>(Resource.Id.healthMeatWithholdingNoDataImage);
                image.SetColorFilter(Resources.GetColor(Resource.Color.WHITE));
                image.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.Alert));
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMeatWithholdingNoDataText).Text = MeatWithholdingTabViewModel.EmptyMessage;
            }
            else if (MeatWithholdingTabViewModel.IsEmptySearch)
            {
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMeatWithholdingVisibleAnimals).Text = MeatWithholdingTabViewModel.NoAnimalsInSearchMessage;
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMeatWithholdingVisibleAnimals).Visibility = ViewStates.Visible;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingListView).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData).Visibility = ViewStates.Gone;
            }
            else
            {
                var scrollToPosition = 0;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingListView).Visibility = ViewStates.Visible;
                _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData).Visibility = ViewStates.Gone;
                _fragmentView.FindViewById<TextView>(Resource.Id.healthMeatWithholdingVisibleAnimals).Visibility = ViewStates.Gone;
                // When both flags are set, today's position wins and the offset is reset to 0.
                if (_shouldMeatListScrollToToday)
                {
                    scrollToPosition = MeatWithholdingTabViewModel.TodayPosition;
                    _lastMeatOffset = 0;
                }
                else if (_shouldMeatListScrollToLastKnown)
                {
                    scrollToPosition = _currentMeatWithholdingListScrollPosition;
                }

                if (scrollToPosition > 0)
                {
                    var layout = MeatWithholdingList.GetLayoutManager() as LinearLayoutManager;
                    layout.ScrollToPositionWithOffset(scrollToPosition, _lastMeatOffset);
                }
            }


            _shouldMeatListScrollToLastKnown = false;
            _shouldMeatListScrollToToday = false;
        }

        /// <summary>
        /// Same saving and restore logic as the milk search. Unlike the milk handler, it leaves the
        /// scroll-to-today flag unchanged.
        /// </summary>
        private void MeatSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(MeatWithholdingTabViewModel.FilterText))
            {
                SetCurrentMeatWithholdingListPositon();
            }

            else if (string.IsNullOrEmpty(MeatSearchBox.Text))
            {
                _shouldMeatListScrollToLastKnown = true;
            }

            MeatWithholdingTabViewModel.FilterText = MeatSearchBox.Text;
            MeatWithholdingTabViewModel.Filter(false, _nextChangeIsScan);
            _nextChangeIsScan = false;
        }

        protected EditText MeatSearchBox { get { return _fragmentView.FindViewById<EditText>(Resource.Id.healthMeatWithholdingSearchBox); } }
        protected RecyclerView MeatWithholdingList { get { return _fragmentView.FindViewById<RecyclerView>(Resource.Id.healthMeatWithholdingListView); } }

        private MeatWithholdingAdapter _meatWithHoldingAdapter;
        private bool _shouldMeatListScrollToLastKnown;
        private int _lastMeatOffset;
        private int _currentMeatWithholdingListScrollPosition;
        public MeatWitholdingTabViewModel MeatWithholdingTabViewModel { get; set; }

        /// <summary>
        /// The values must match the order in which InitialiseTabs adds the tabs, because the code
        /// casts Host.CurrentTab straight to this enum. The Description text feeds analytics and
        /// event strings.
        /// </summary>
        private enum HealthTab
        {
            [Description("To-do")]
            ToDo = 0,
            [Description("Recent events")]
            RecentEvents = 1,
            [Description("Milk withholding")]
            MilkWithholding = 2,
            [Description("Meat withholding")]
            MeatWithholding = 3
        }

        /// <summary>
        /// Tabs are added in HealthTab order, and each one pairs a content view id with an
        /// indicator built by BuildTabView.
        /// </summary>
        private void InitialiseTabs()
        {
            Host = _fragmentView.FindViewById<TabHost>(Resource.Id.healthTabHost);
            Host.Setup();

            var spec = Host.NewTabSpec("To-do");
            spec.SetContent(Resource.Id.healthTodoListTab);
            spec.SetIndicator(BuildTabView("To-do", Host.Context, Resource.Drawable.Health_ICON, false));
            Host.AddTab(spec);

            var recentEventsSpec = Host.NewTabSpec("RecentEvents");
            recentEventsSpec.SetContent(Resource.Id.healthRecentEventsTab);
            recentEventsSpec.SetIndicator(BuildTabView("Recent events", Host.Context, Resource.Drawable.HealthEvents_ICON, false));
            Host.AddTab(recentEventsSpec);

            var milkWithHoldingSpec = Host.NewTabSpec("MilkWithholding");
            milkWithHoldingSpec.SetContent(Resource.Id.healthMilkWithholdingListTab);
            milkWithHoldingSpec.SetIndicator(BuildTabView("Milk withholding", Host.Context, Resource.Drawable.HealthMilkWithholding_ICON, false));
            Host.AddTab(milkWithHoldingSpec);

            var meatWithholdingSpec = Host.NewTabSpec("MeatWithholding");
            meatWithholdingSpec.SetContent(Resource.Id.healthMeatWithholdingListTab);
            meatWithholdingSpec.SetIndicator(BuildTabView("Meat withholding", Host.Context, Resource.Drawable.HealthMeatWithholding_ICON, false));
            Host.AddTab(meatWithholdingSpec);

            // Restores the tab selected earlier in the session, or falls back to To-do. This is
            // set before TabChanged is subscribed, so the initial selection does not trigger a
            // load, and the load comes from OnResume instead.
            Host.CurrentTab = Session.SelectedFragmentTab ?? TODO_TAB;

            // Each user tab switch records the screen view and then loads the new tab.
            Host.TabChanged += (s, e) =>
            {
                RecordScreenView();
                LoadHealthLists();
            };

            // Paired with ListenToCheckChange at the end of UpdateMilkWithholdingList.
            MilkWithholdingTabViewModel.IgnoreCheckChange();

            // Lets the label next to the switch toggle it, but only when no reload is pending.
            _dryCowTextButton.Click += (s, e) =>
            {
                if (_canCheckChange)
                {
                    _dryCowSwitch.Checked = !_dryCowSwitch.Checked;
                }
            };

            // The initial state is set before the handler is attached, so it does not start a
            // reload.
            _dryCowSwitch.Checked = MilkWithholdingTabViewModel.IsDryCowSwitchOn;
            _dryCowSwitch.CheckedChange += DryCowSwitch_CheckedChange;

            // ItemsChanged may be raised off the UI thread, so the list update is marshalled. It
            // is skipped when there is no activity reference.
            MilkWithholdingTabViewModel.ItemsChanged += (s, e) =>
            {
                if (_activity != null)
                {
                    _activity.SafeRunOnUiThread(() => UpdateMilkWithholdingList());
                }
            };

            MeatWithholdingTabViewModel.ItemsChanged += (s, e) =>
            {
                if (_activity != null)
                {
                    _activity.SafeRunOnUiThread(() => UpdateMeatWithholdingList());
                }
            };
        }

        /// <summary>
        /// Shows the milk spinner, asks the next render to jump to today, passes the new switch
        /// state to the view model's debouncer, and locks the text button until the list updates.
        /// </summary>
        private void DryCowSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ShowMilkListLoadingSpinner();
            _shouldMilkListScrollToToday = true;
            MilkWithholdingTabViewModel.StartLoadingSpinnerDebouncer(e.IsChecked);
            _canCheckChange = false;

        }

        /// <summary>
        /// Hides every other state view, so only the spinner is visible until
        /// UpdateMilkWithholdingList restores the right one.
        /// </summary>
        private void ShowMilkListLoadingSpinner()
        {
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingLoadingAnimalsSpinner).Visibility = ViewStates.Visible;
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingListView).Visibility = ViewStates.Gone;
            _fragmentView.FindViewById(Resource.Id.healthMilkWithholdingNoData).Visibility = ViewStates.Gone;
            _fragmentView.FindViewById<TextView>(Resource.Id.healthMilkWithholdingVisibleAnimals).Visibility = ViewStates.Gone;
        }

        private void ShowMeatListLoadingSpinner()
        {
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingLoadingAnimalsSpinner).Visibility = ViewStates.Visible;
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingListView).Visibility = ViewStates.Gone;
            _fragmentView.FindViewById(Resource.Id.healthMeatWithholdingNoData).Visibility = ViewStates.Gone;
            _fragmentView.FindViewById<TextView>(Resource.Id.healthMeatWithholdingVisibleAnimals).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Runs on the UI thread. The flag is set before Text is assigned because assigning Text
        /// raises TextChanged, which reads and then clears the flag. On the other tabs the flag
        /// stays set until the next search edit.
        /// </summary>
        protected override void EidScanned(object sender, Core.Events.EidScannedEventArgs e)
        {
            _activity.SafeRunOnUiThread(() =>
            {

                _nextChangeIsScan = true;

                if (Host.CurrentTab == (int)HealthTab.MilkWithholding)
                {
                    MilkSearchBox.Text = e.Eid;
                    // Moves the caret to the end of the scanned EID.
                    MilkSearchBox.SetSelection(MilkSearchBox.Length());
                }

                if (Host.CurrentTab == (int)HealthTab.MeatWithholding)
                {
                    MeatSearchBox.Text = e.Eid;
                    MeatSearchBox.SetSelection(MeatSearchBox.Length());
                }
            });
        }

        public override void RecordScreenView()
        {
            var tab = (HealthTab)Host.CurrentTab;
            // Combines the section's analytics name from Settings with the current tab's
            // description.
            TroubleshootingSupportService.Instance.RecordScreenView(Settings.CurrentSection.GetNameForAnalytics(), tab.Description(), this);
        }

        /// <summary>
        /// Inflates one tab indicator cell. The text uses a colour state list, and the icon is
        /// wrapped in a TabHostStateDrawable built with the activity and image view.
        /// </summary>
        private View BuildTabView(string text, Context context, int resourceID, bool disabled)
        {
            var row = LayoutInflater.From(context).Inflate(Resource.Layout.TabIndicatorCell, null);

            row.FindViewById<TextView>(Resource.Id.textView1).Text = text;
            row.FindViewById<TextView>(Resource.Id.textView1).SetTextColor(Resources.GetColorStateList(Resource.Drawable.racing_tabs_textcolour));

            var imageView = row.FindViewById<ImageView>(Resource.Id.imageView1);
            imageView.SetImageDrawable(new TabHostStateDrawable(new Drawable[] { Resources.GetDrawable(resourceID) }, _activity, imageView));

            return row;
        }

        /// <summary>
        /// The Transitioning guard stops repeated taps from opening several detail screens. The
        /// row's plan id is passed as a string under the "EventID" extra.
        /// </summary>
        private void actions_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;

            HealthActionAdapter actionsAdapter = (sender as ListView).Adapter as HealthActionAdapter;

            HealthActionModel healthListItem = actionsAdapter[e.Position];

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "View treatment plan group");

            string eventToHighlight = healthListItem.HealthPlanId.ToString();
            Intent intent = new Intent(_activity, typeof(HealthViewPlanDetailActivity));
            intent.PutExtra("EventID", eventToHighlight);
            StartActivity(intent);
        }

        /// <summary>
        /// Only HealthRecord and DryOff rows respond. Any other type resets Transitioning, so later
        /// taps still work.
        /// </summary>
        private void recents_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;

            RecentHealthEventsAdapter eventsAdapter = (sender as ListView).Adapter as RecentHealthEventsAdapter;

            RecentHealthEventBatchViewModel recentHealthEvent = eventsAdapter[e.Position];

            if (recentHealthEvent.EventType != EventType.HealthRecord && recentHealthEvent.EventType != EventType.DryOff)
            {
                Transitioning = false;
                return;
            }

            // Recovered batches always open for editing, whatever their status. Dry-off batches
            // open in the dry-off summary, and all others in the health summary.
            if (recentHealthEvent is RecoveredHealthEventBatchViewModel recovered)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Edit recovered event");

                if (recentHealthEvent.EventType == EventType.DryOff)
                {
                    ViewModel.BeginEditRecoveredDryOffEvent(recovered);

                    var intent = new Intent(_activity, typeof(DryOffSummaryActivity));
                    intent.PutExtra("IsEditingUnsent", true);
                    StartActivity(intent);
                }
                else
                {
                    ViewModel.BeginEditRecoveredEvent(recovered);

                    var intent = new Intent(_activity, typeof(HealthSummaryActivity));
                    intent.PutExtra("IsEditingUnsent", true);
                    StartActivity(intent);
                }
            }
            else if (recentHealthEvent.Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
            {
                if (recentHealthEvent.EventType == EventType.HealthRecord)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Edit unsent event");

                    ViewModel.BeginEditEvent(recentHealthEvent);

                    var intent = new Intent(_activity, typeof(HealthSummaryActivity));
                    intent.PutExtra("IsEditingUnsent", true);
                    StartActivity(intent);
                }
                else if (recentHealthEvent.EventType == EventType.DryOff)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Edit unsent event - dry off");

                    ViewModel.BeginEditDryOffEvent(recentHealthEvent);

                    var intent = new Intent(_activity, typeof(DryOffSummaryActivity));
                    intent.PutExtra("IsEditingUnsent", true);
                    StartActivity(intent);
                }
            }
            else
            {
                if (recentHealthEvent.EventType == EventType.HealthRecord)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "View event group");

                    // The selected batch's events are stored on the view model before the detail
                    // activity starts.
                    ViewModel.SelectEventBatch(recentHealthEvent.Events);
                    Intent intent = new Intent(_activity, typeof(HealthViewEventDetailActivity));
                    StartActivity(intent);
                }
                else if (recentHealthEvent.EventType == EventType.DryOff)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "View event group - dry off");

                    ViewModel.SelectEventBatch(recentHealthEvent.Events);
                    Intent intent = new Intent(_activity, typeof(DryOffViewEventDetailActivity));
                    StartActivity(intent);
                }
            }
        }
    }
}
