/*
 * Runs a two-tab landing screen: one tab lists holding pen events that can be approved or deleted
 * in bulk, the other lists recent activity. Lists load on thread-pool threads through the view
 * models, which raise ItemsChanged. The handlers marshal onto the UI thread, build or refresh the
 * RecyclerView adapters, and then pick a loader, list or empty-state layout. OnResume subscribes
 * to app-wide download, connectivity, upload and banner events, and OnPause removes the same
 * handlers. The inherited Transitioning flag blocks repeated tab switches and item taps until a
 * bind finishes or the screen resumes. In action mode the approve and delete buttons show, the tab
 * bar hides, and confirmation goes through DialogViewModel, whose dismissal can start a background
 * sync.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using TabHost = Android.Widget.TabHost;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    /// <summary>
    /// The screen name matches the "Landing" string that RecordScreenView sends with each tab's
    /// description.
    /// </summary>
    [ScreenDescription("Landing")]
    public class HoldingPenFragment : BaseSectionFragment
    {
        /// <summary>
        /// Root of the inflated layout; every FindViewById property below reads from it, so none of
        /// them can be used before OnCreateView has run.
        /// </summary>
        private View view;
        private HomeActivity _activity;
        public TabHost Host;
        /// <summary>
        /// Stays null until the first ItemsChanged with dataUpdated true creates it; later data
        /// goes through SetData on the same instance.
        /// </summary>
        private HoldingPenSummaryListAdapter _holdingPenEventsAdapter = null;
        protected AlertDialog CurrentDialog;
        private RecentActivitySummaryListAdapter _recentActivityAdapter;
        /// <summary>
        /// Resolved from the container on every read rather than stored.
        /// </summary>
        public ApplicationSession Session
        {
            get { return IoC.Get<ApplicationSession>(); }
        }

        public ApplicationSettings Settings { get; set; }

        /// <summary>
        /// This and the other view models must be assigned before OnCreateView, because Initialise
        /// subscribes to their events straight away.
        /// </summary>
        public HoldingPenHomeViewModel HoldingPenViewModel { get; set; }
        public HoldingPenBannerViewModel BannerViewModel { get; set; }
        public HoldingPenDialogViewModel DialogViewModel { get; set; }

        /// <summary>
        /// True when the device is offline or the last holding pen sync did not succeed; it
        /// switches the empty state to the awaiting-connection icon and message.
        /// </summary>
        private bool _shouldShowAwaitingConnection => !MindaApplication.ConnectivityService.IsConnected || !BannerViewModel.HoldingPenLastSyncSuceeded;

        /// <summary>
        /// The empty holding pen layout is allowed only when waiting for a connection or when the
        /// pen is known to be empty and up to date; otherwise the spinner stays.
        /// </summary>
        private bool _canShowEmptyContainer => _shouldShowAwaitingConnection || HoldingPenViewModel.IsHoldingPenEmptyAndUpToDate;

        private bool _isActionable => BannerViewModel.IsActionable;
        private bool _isApprovable => BannerViewModel.IsApprovable;

        public override MindaSection SectionType => MindaSection.HoldingPen;

        /// <summary>
        /// Looked up again on every access instead of being cached.
        /// </summary>
        protected RecyclerView HoldingPenList => view.FindViewById<RecyclerView>(Resource.Id.HoldingPenSummaryList);
        private Switch ActionSwitch => view.FindViewById<Switch>(Resource.Id.switchActions);
        private Button ActionTextButton => view.FindViewById<Button>(Resource.Id.txtSwitchActions);

        private Button ApproveButton => view.FindViewById<Button>(Resource.Id.approveButton);
        private Button DeleteButton => view.FindViewById<Button>(Resource.Id.deleteButton);

        public RecentActivityHomeViewModel RecentActivityViewModel { get; set; }

        /// <summary>
        /// The recent activity counterpart of _canShowEmptyContainer, sharing the same connection
        /// test.
        /// </summary>
        private bool _canShowRecentActivityEmptyContainer => _shouldShowAwaitingConnection || RecentActivityViewModel.IsRecentActivityEmptyAndUpToDate;

        protected RecyclerView RecentActivityList => view.FindViewById<RecyclerView>(Resource.Id.RecentActivitySummaryListView);

        /// <summary>
        /// Inflates without attaching to the container and wires everything in Initialise before
        /// the view is handed back.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = inflater.Inflate(Resource.Layout.holding_pen_home, container, false);
            _activity = Activity;
            Initialise();
            return view;
        }

        /// <summary>
        /// Hooks view model events first so that no ItemsChanged raised later is missed, then sets
        /// up the controls, lists and tabs, leaving both tabs on a spinner until data arrives.
        /// </summary>
        private void Initialise()
        {
            HoldingPenViewModel.ItemsChanged += HoldingPenViewModel_ItemsChanged;
            HoldingPenViewModel.ActionModeChanged += HoldingPenViewModel_ActionModeChanged;
            DialogViewModel.ApproveClicked += LogEvent_Approve;
            DialogViewModel.DeleteClicked += LogEvent_Delete;
            DialogViewModel.DialogDismissed += DialogDismissed;

            // The text beside the switch toggles it, which raises CheckedChange just as a direct
            // tap would.
            ActionTextButton.Click += (s, e) =>
            {
                ActionSwitch.Checked = !ActionSwitch.Checked;
            };

            // Unchecking before the handler is attached keeps this first state from reaching the
            // view model.
            ActionSwitch.Checked = false;
            ActionSwitch.CheckedChange += ActionSwitch_CheckedChange;
            view.FindViewById(Resource.Id.holdingPenActionsRowButtons).Visibility = HoldingPenViewModel.CanActionEvents ? ViewStates.Visible : ViewStates.Gone;

            ApproveButton.Click += ApproveButton_Click;
            DeleteButton.Click += DeleteButton_Click;

            // Both lists use a vertical linear layout and a scroll listener from the utilities
            // namespace, one per list.
            HoldingPenList.SetLayoutManager(new LinearLayoutManager(_activity));
            HoldingPenList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(_activity));
            ShowHoldingPenSpinnerView();

            RecentActivityViewModel.ItemsChanged += RecentActivityViewModel_ItemsChanged;
            RecentActivityList.SetLayoutManager(new LinearLayoutManager(_activity));
            RecentActivityList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(_activity));

            ShowRecentActivitySpinnerView();
            InitialiseTabs();
        }

        /// <summary>
        /// Tabs are added in HoldingPenTab order, so casting Host.CurrentTab to HoldingPenTab (and
        /// back with an int cast) relies on the first tab being HoldingPen and the second
        /// RecentActivity.
        /// </summary>
        private void InitialiseTabs()
        {
            Host = view.FindViewById<TabHost>(Resource.Id.tab_host);

            Host.Setup();

            TabHost.TabSpec spec = Host.NewTabSpec("HoldingPen");
            spec.SetContent(Resource.Id.layout_tab2);
            spec.SetIndicator(BuildTabView("Holding pen", Host.Context, Resource.Drawable.ico_holding_pen_active, false));
            Host.AddTab(spec);

            TabHost.TabSpec spec2 = Host.NewTabSpec("RecentActivity");
            spec2.SetContent(Resource.Id.layout_tab3);
            spec2.SetIndicator(BuildTabView("Recent activity", Host.Context, Resource.Drawable.ico_recent_activity_active, false));
            Host.AddTab(spec2);
            

            // The first tab is selected before TabChanged is subscribed, so no handler runs for
            // this initial selection.
            Host.CurrentTab = 0;
            Host.TabChanged += (s, e) =>
            {
                // A second tab change while one is still loading is ignored; Bind(bool) clears the
                // flag once the lists for the new tab are bound.
                if (Transitioning)
                {
                    return;
                }
                Transitioning = true;
                RecordScreenView();
                LoadCurrentTabLists();
            };
        }
        
        /// <summary>
        /// Sends the enum description of the current tab as the screen name, with "Landing" as the
        /// screen group.
        /// </summary>
        public override void RecordScreenView()
        {
            var tab = (HoldingPenTab)Host.CurrentTab;
            TroubleshootingSupportService.Instance.RecordScreenView(EnumUtil.Description(tab), "Landing", this);
        }
        

        /// <summary>
        /// Builds a tab indicator from the layout, setting the label, a colour state list for the
        /// text and the icon wrapped in a TabHostStateDrawable tied to that image view.
        /// </summary>
        private View BuildTabView(string text, Context context, int resourceID, bool disabled)
        {
            var tabIndicator = LayoutInflater.From(context).Inflate(Resource.Layout.tab_indicator, null);
            tabIndicator.FindViewById<TextView>(Resource.Id.txtView).Text = text;
            tabIndicator.FindViewById<TextView>(Resource.Id.txtView).SetTextColor(Resources.GetColorStateList(Resource.Drawable.tab_colour));

            var iv = tabIndicator.FindViewById<ImageView>(Resource.Id.imgView);
            iv.SetImageDrawable(new TabHostStateDrawable(new Drawable[] { Resources.GetDrawable(resourceID) }, _activity, iv));
            return tabIndicator;
        }

        

        /// <summary>
        /// The parameter hides the view field; callers pass whichever view has focus, and its
        /// window token identifies the window whose keyboard is closed.
        /// </summary>
        public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
        {
            (_activity.GetSystemService(Context.InputMethodService) as InputMethodManager).HideSoftInputFromWindow(view.WindowToken, flags);
        }

        /// <summary>
        /// Loads the current tab's data on a worker thread and then binds on the UI thread, so
        /// Bind(false) runs after the synchronous load call has returned.
        /// </summary>
        public void LoadCurrentTabLists()
        {
            ThreadPool.QueueUserWorkItem(w =>
            {
                switch ((HoldingPenTab)Host.CurrentTab)
                {
                    case HoldingPenTab.HoldingPen:
                        HoldingPenViewModel.LoadBackgroundHoldingPenEvents(false);
                        break;
                    case HoldingPenTab.RecentActivity:
                        RecentActivityViewModel.LoadBackgroundRecentActivities(false);
                        break;
                }

                _activity.SafeRunOnUiThread(() =>
                {
                    Bind(false);
                });
            });
        }

        /// <summary>
        /// Raised through RateLimitedConnectivityCallback and also called directly from OnResume.
        /// It updates the banner and then either starts a delayed download once a connection exists
        /// or just refreshes the current tab's layout.
        /// </summary>
        private void ConnectionStatusChanged(bool connected)
        {
            BannerViewModel.IsOnline = connected;
            RefreshUIComponents();
            // A download is attempted only when the link is up and the view model reports the sync
            // as delayed; every other case refreshes the current tab's layout on the UI thread.
            if (connected && HoldingPenViewModel.IsHoldingPenSyncDelayed)
            {
                DownloadHoldingPenIfNeeded();
            }
            else
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    UpdateUIState();
                });
            }
        }

        /// <summary>
        /// Approve and delete uploads both end here with a forced rebind, so the list reflects the
        /// items that were removed.
        /// </summary>
        private void UploadService_Success()
        {
            Bind(true);
        }

        /// <summary>
        /// Left empty; binding goes through Bind(bool), which dispatches on the current tab.
        /// </summary>
        public override void Bind()
        {
            
        }

        /// <summary>
        /// Dispatches on the current tab and then clears Transitioning, ending the guard that
        /// TabChanged set.
        /// </summary>
        private void Bind(bool force)
        {
            switch ((HoldingPenTab)Host.CurrentTab)
            {
                case HoldingPenTab.HoldingPen:
                    BindHoldingPenUI(force);
                    break;
                case HoldingPenTab.RecentActivity:
                    BindRecentActivityUI(force);
                    break;
            }
            Transitioning = false;
        }

        /// <summary>
        /// The banner and downloaded message apply only to the holding pen tab; recent activity
        /// updates just its header text. Both paths run on the UI thread, so this can be called
        /// from any thread.
        /// </summary>
        private void BindBannerText()
        {
            switch ((HoldingPenTab)Host.CurrentTab)
            {
                case HoldingPenTab.HoldingPen:
                    _activity.SafeRunOnUiThread(() =>
                    {
                        var bannerTextView = view.FindViewById<TextView>(Resource.Id.holdingPenBannerNotificationText);
                        HoldingPenBannerHelper.Update(MindaApplication.ApplicationContext, bannerTextView, BannerViewModel.BannerInfo);

                        view.FindViewById<TextView>(Resource.Id.holdingPenDownloadedMessage).Text = HoldingPenViewModel.HoldingPenDownloadedMessage;
                    });
                    break;
                case HoldingPenTab.RecentActivity:
                    _activity.SafeRunOnUiThread(() =>
                    {
                        view.FindViewById<TextView>(Resource.Id.recentActivityHeaderText).Text = RecentActivityViewModel.RecentActivtyDownloadedMessage;
                    });
                    break;
            }
        }

        /// <summary>
        /// Without a current herd the method returns before subscribing to any service event or
        /// starting a download.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (HoldingPenViewModel.CurrentHerd == null) return;
            // Clears the guards that an item tap set before launching a detail activity, so tabs
            // and taps work again on return.
            Transitioning = false;
            Host.TabWidget.Enabled = true;

            HoldingPenViewModel.CheckAnyProcessingEvents();
            // Runs before the service handlers are attached, so this first status update comes
            // from the current display state rather than from a callback.
            ConnectionStatusChanged(MindaApplication.ConnectivityService.IsConnectedForDisplay);
            var lastDownload = HoldingPenViewModel.CurrentHerd.HoldingPenLastDownloaded;
            // Each subscription here has a matching removal in OnPause; adding one without the
            // other would leave handlers attached to a paused fragment.
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded += HoldingPenSync_Succeeded;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail += HoldingPenSync_Failed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback += ConnectionStatusChanged;
            MindaApplication.UploadService.ApproveSuccess += UploadService_Success;
            MindaApplication.UploadService.DeleteSuccess += UploadService_Success;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI += RefreshUIComponents;

            // A download finished within the last second counts as a fresh success and is bound
            // directly. For example, a download 0.6 s ago passes the test, while one 1.5 s ago
            // goes through DownloadHoldingPenIfNeeded.
            if (lastDownload >= DateTime.Now.AddSeconds(-1))
            {
                HoldingPenSync_Succeeded();
            }
            else
            {
                DownloadHoldingPenIfNeeded();
            }
            RefreshUIComponents();
            HoldingPenViewModel.ClearBatchSession();
        }

        /// <summary>
        /// Called by the download service when a holding pen sync fails.
        /// </summary>
        private void HoldingPenSync_Failed()
        {
            // Service events can still arrive when the fragment is not attached, so nothing is
            // touched unless IsAdded is true.
            if (IsAdded)
            {
                switch ((HoldingPenTab)Host.CurrentTab)
                {
                    case HoldingPenTab.HoldingPen:
                        _activity.SafeRunOnUiThread(() =>
                        {
                            var wasPreviouslyRefreshing = HoldingPenViewModel.IsHoldingPenRefreshing;
                            HoldingPenViewModel.IsHoldingPenRefreshing = false;
                            // && binds tighter than ||, so this reads as: previously refreshing,
                            // or (awaiting connection and action mode off). For example, if a
                            // refresh was running, the rebind is forced even in action mode.
                            if (wasPreviouslyRefreshing || _shouldShowAwaitingConnection && !HoldingPenViewModel.IsActionModeSwitchOn)
                            {
                                Bind(true);
                            }
                            BindBannerText();
                            // After a failure the switch is disabled outside action mode, or only
                            // the approve and delete buttons are disabled inside it.
                            DisableActionSwitch();
                            UpdateHoldingPenUIState();
                        });
                        break;
                    case HoldingPenTab.RecentActivity:
                        _activity.SafeRunOnUiThread(() =>
                        {
                            if (_shouldShowAwaitingConnection)
                            {
                                Bind(true);
                            }
                            UpdateRecentActivityUIState();
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Decides whether to start a background download or bind from the data already held, with
        /// a Refresh resolution taking priority over both.
        /// </summary>
        private void DownloadHoldingPenIfNeeded()
        {
            // When the activity's last flow ended in a refresh, the view model is forced to
            // refresh and the spinner shows, skipping the connectivity and ShouldSyncNow checks.
            if (_activity.LastFlowResolution == HomeActivity.ResolutionType.Refresh)
            {
                HoldingPenViewModel.ForceRefreshHoldingPen();
                ShowHoldingPenSpinnerView();
                return;
            }

            // When offline or not yet due, the list is rebound from local data; otherwise a
            // background sync starts, and its outcome comes back through the succeeded or failed
            // handlers attached in OnResume.
            if (!MindaApplication.ConnectivityService.IsConnected || !HoldingPenViewModel.ShouldSyncNow)
            {
                Bind(true);
            }
            else
            {
                MindaApplication.HoldingPenDownloadService.DoBackgroundSync(null, true);
            }
        }

        /// <summary>
        /// Closes the keyboard for whichever view has focus and then detaches every handler that
        /// OnResume attached.
        /// </summary>
        public override void OnPause()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                if (_activity.CurrentFocus != null)
                    HideKeyboard(_activity.CurrentFocus);
            });
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncSucceeded -= HoldingPenSync_Succeeded;
            MindaApplication.HoldingPenDownloadService.HoldingPenSyncFail -= HoldingPenSync_Failed;
            MindaApplication.ConnectivityService.RateLimitedConnectivityCallback -= ConnectionStatusChanged;
            MindaApplication.UploadService.ApproveSuccess -= UploadService_Success;
            MindaApplication.UploadService.DeleteSuccess -= UploadService_Success;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI -= RefreshUIComponents;
            base.OnPause();
        }

        /// <summary>
        /// Called by the download service on success; it binds on the UI thread only while the
        /// fragment is attached.
        /// </summary>
        private void HoldingPenSync_Succeeded()
        {
            if (IsAdded)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    var wasPreviouslyRefreshing = HoldingPenViewModel.IsHoldingPenRefreshing;
                    HoldingPenViewModel.IsHoldingPenRefreshing = false;
                    // The reload is forced only when a refresh had been in progress; otherwise a
                    // normal bind is enough.
                    Bind(wasPreviouslyRefreshing);
                    RefreshUIComponents();
                });
            }
        }

        /// <summary>
        /// Recomputes the banners and then binds the banner text and the switch state. This can run
        /// off the UI thread because both binding steps marshal to it.
        /// </summary>
        private void RefreshUIComponents()
        {
            BannerViewModel.UpdateNotificationsBanners();
            BindBannerText();
            if (BannerViewModel.IsActionable)
            {
                EnableActionSwitch();
            }
            else
            {
                DisableActionSwitch();
            }
        }

        private void UpdateUIState()
        {
            switch ((HoldingPenTab)Host.CurrentTab)
            {
                case HoldingPenTab.HoldingPen:
                    UpdateHoldingPenUIState();
                    break;
                case HoldingPenTab.RecentActivity:
                    UpdateRecentActivityUIState();
                    break;
            }
        }

        /// <summary>
        /// Every change to the switch, whether from the user or from code, is copied into the view
        /// model's action mode flag.
        /// </summary>
        private void ActionSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            HoldingPenViewModel.IsActionModeSwitchOn = e.IsChecked;
        }

        /// <summary>
        /// The interaction gate stops a second dialog from opening; it stays closed until
        /// DialogDismissed re-enables it.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (!_activity.InteractionEnabled) return;
            _activity.DisableFragmentInteraction();

            DialogViewModel.Create(HoldingPenDialogScreen.DeleteConfirm, HoldingPenViewModel.EventsToDelete, 0);
        }

        private void ApproveButton_Click(object sender, EventArgs e)
        {
            if (!_activity.InteractionEnabled) return;
            _activity.DisableFragmentInteraction();

            // Approve passes the number of selected events with warnings to the dialog, while
            // delete passes zero.
            DialogViewModel.Create(HoldingPenDialogScreen.ApproveConfirm, HoldingPenViewModel.EventsToApprove, HoldingPenViewModel.SelectedWarningCount);
        }

        /// <summary>
        /// DialogViewModel raises this with an integer that is logged together with the action
        /// name.
        /// </summary>
        private void LogEvent_Delete(int value)
        {
            HoldingPenViewModel.LogEvent("Delete", value);
        }

        private void LogEvent_Approve(int value)
        {
            HoldingPenViewModel.LogEvent("Approve", value);
        }

        /// <summary>
        /// dataUpdated true means a new event list: the adapter is created on first use, or its
        /// data is replaced. false means the same list changed in place, so only a redraw is
        /// requested.
        /// </summary>
        private void HoldingPenViewModel_ItemsChanged(bool dataUpdated)
        {
            _activity.SafeRunOnUiThread(() =>
            {
                if (dataUpdated)
                {
                    if (_holdingPenEventsAdapter == null)
                    {
                        _holdingPenEventsAdapter = new HoldingPenSummaryListAdapter(_activity, HoldingPenViewModel.HoldingPenEventModels, HoldingPen_ItemClicked);
                        HoldingPenList.SetAdapter(_holdingPenEventsAdapter);
                    }
                    else
                    {
                        _holdingPenEventsAdapter.SetData(HoldingPenViewModel.HoldingPenEventModels);
                    }
                }
                else
                {
                    _holdingPenEventsAdapter.NotifyDataSetChanged();
                }

                // Layout state is recalculated after the adapter changes, then the button labels
                // and enabled states.
                UpdateHoldingPenUIState();
                UpdateHoldingPenButtonState();
            });
        }

        /// <summary>
        /// Adapter rows take on the action mode setting; in action mode the buttons show with
        /// current counts and the tab bar hides, and leaving action mode hides the buttons and
        /// re-enables the switch only if the banner is actionable.
        /// </summary>
        private void HoldingPenViewModel_ActionModeChanged()
        {
            _holdingPenEventsAdapter?.SetActionable(HoldingPenViewModel.IsActionModeSwitchOn);

            if (HoldingPenViewModel.IsActionModeSwitchOn)
            {
                ApproveButton.Visibility = ViewStates.Visible;
                DeleteButton.Visibility = ViewStates.Visible;
                UpdateHoldingPenButtonState();
            }
            else
            {
                ApproveButton.Visibility = ViewStates.Gone;
                DeleteButton.Visibility = ViewStates.Gone;
                ActionSwitch.Enabled = _isActionable;
                ActionTextButton.Enabled = _isActionable;
            }
            ShowOrHideBottomNavBar(HoldingPenViewModel.IsActionModeSwitchOn);
        }

        /// <summary>
        /// Passing true hides the tab bar and false shows it again.
        /// </summary>
        private void ShowOrHideBottomNavBar(bool hide)
        {
            Host.TabWidget.Visibility = hide? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Outside action mode the switch and its label are disabled. In action mode the switch
        /// stays enabled and only the approve and delete buttons are disabled.
        /// </summary>
        private void DisableActionSwitch()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                if (!HoldingPenViewModel.IsActionModeSwitchOn)
                {
                    ActionSwitch.Enabled = false;
                    ActionTextButton.Enabled = false;
                }
                else
                {
                    ApproveButton.Enabled = false;
                    DeleteButton.Enabled = false;
                }
            });
        }

        /// <summary>
        /// In action mode the switch is enabled and the buttons are recomputed from the current
        /// selection; outside it, the switch follows the banner's actionable flag.
        /// </summary>
        private void EnableActionSwitch()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                if (HoldingPenViewModel.IsActionModeSwitchOn)
                {
                    ActionSwitch.Enabled = true;
                    ActionTextButton.Enabled = true;
                    UpdateHoldingPenButtonState();
                }
                else
                {
                    ActionSwitch.Enabled = _isActionable;
                    ActionTextButton.Enabled = _isActionable;
                }
            });
        }

        /// <summary>
        /// Interaction is always re-enabled here. A successful confirm shows the spinner and starts
        /// a background sync to reload the pen, while a cancel only restores the switch.
        /// </summary>
        private void DialogDismissed(DialogDismissedState dismissedState)
        {
            _activity.EnableFragmentInteraction();
            if (dismissedState == DialogDismissedState.Success)
            {
                ShowHoldingPenSpinnerView();
                MindaApplication.HoldingPenDownloadService.DoBackgroundSync(null, true);
            }
            else
            {
                EnableActionSwitch();
            }
        }

        /// <summary>
        /// Setting Checked raises CheckedChange and so reaches ActionSwitch_CheckedChange; the two
        /// view model calls bracket the change and must stay in this order around it.
        /// </summary>
        private void ActionSwitchChangeNoRefresh(bool check)
        {
            HoldingPenViewModel.IgnoreCheckChange();
            ActionSwitch.Checked = check;
            HoldingPenViewModel.ListenToCheckChange();
        }
        /// <summary>
        /// Starts a background load unless a refresh is already running, then shows the loader if
        /// nothing has been loaded yet.
        /// </summary>
        private void BindHoldingPenUI(bool force)
        {
            if (!HoldingPenViewModel.IsHoldingPenRefreshing)
            {
                ThreadPool.QueueUserWorkItem(w => HoldingPenViewModel.LoadBackgroundHoldingPenEvents(force));
            }

            // In action mode a non-forced bind stops here, so the loader is not shown over the
            // list while events are being selected.
            if (ActionSwitch.Checked && !force)
            {
                return;
            }

            if (!HoldingPenViewModel.HasLoadedHoldingPenEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.holdingPenLoaderView).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.holdingPenDataContainer).Visibility = ViewStates.Gone;
                });
            }
        }

        /// <summary>
        /// In action mode a tap toggles the row's check. Otherwise the tap opens the event in its
        /// own activity, provided no transition is in progress.
        /// </summary>
        private void HoldingPen_ItemClicked(HoldingPenHomeEventModel selectedEvent)
        {
            if (HoldingPenViewModel.IsActionModeSwitchOn)
            {
                selectedEvent.IsChecked = !selectedEvent.IsChecked;
                try
                {
                    // Only the changed row is redrawn; a null position means the item is not in
                    // the adapter and nothing is notified.
                    var position = _holdingPenEventsAdapter.GetItemPosition(selectedEvent);
                    if (position != null)
                        _holdingPenEventsAdapter.NotifyItemChanged(position.Value);
                }
                catch (Java.Lang.IllegalStateException e)
                {
                    MINDASuite.Core.Utilities.LogHelper.Error("HoldingPenFragment", e);
                }

                UpdateHoldingPenButtonState();
            }
            else
            {
                if (Transitioning)
                {
                    return;
                }
                Transitioning = true;

                // Tabs and the switch stay disabled while the detail activity is open; OnResume
                // re-enables the tabs and clears Transitioning on return.
                Host.TabWidget.Enabled = false;
                Host.CurrentTab = (int)HoldingPenTab.HoldingPen;
                ActionSwitch.Enabled = false;

                HoldingPenViewModel.ViewEvent(selectedEvent);
                var intent = new Intent(_activity, typeof(HoldingPenViewSelectedEventsActivity));
                _activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// With no events and the switch off, both buttons hide. Otherwise each label carries its
        /// selected count and is enabled only while the banner allows it: for example 3 deletable
        /// and 0 approvable gives an enabled "Delete (3)" (when actionable) and a disabled
        /// "Approve".
        /// </summary>
        private void UpdateHoldingPenButtonState()
        {
            if (!HoldingPenViewModel.HasAnyHoldingPenEvents && !ActionSwitch.Checked)
            {
                DeleteButton.Visibility = ViewStates.Gone;
                ApproveButton.Visibility = ViewStates.Gone;
                return;
            }

            var countSelected = HoldingPenViewModel.SelectedDeletableCount;
            if (countSelected > 0)
            {
                DeleteButton.Text = $"Delete ({countSelected})";
                DeleteButton.Enabled = _isActionable;
            }
            else
            {
                DeleteButton.Text = "Delete";
                DeleteButton.Enabled = false;
            }
            var countSelectedToApprove = HoldingPenViewModel.SelectedApprovableCount;
            if (countSelectedToApprove > 0)
            {
                ApproveButton.Text = $"Approve ({countSelectedToApprove})";
                ApproveButton.Enabled = _isApprovable;
            }
            else
            {
                ApproveButton.Text = "Approve";
                ApproveButton.Enabled = false;
            }
        }

        /// <summary>
        /// Does nothing until the first load completes, leaving the spinner in place. After that it
        /// shows either the list, the empty slate (awaiting connection or empty), or falls back to
        /// the spinner.
        /// </summary>
        private void UpdateHoldingPenUIState()
        {
            if (!HoldingPenViewModel.HasLoadedHoldingPenEvents)
            {
                return;
            }

            view.FindViewById<TextView>(Resource.Id.holdingPenDownloadedMessage).Text = HoldingPenViewModel.HoldingPenDownloadedMessage;

            if (HoldingPenViewModel.HasAnyHoldingPenEvents)
            {
                view.FindViewById(Resource.Id.holdingPenLoaderView).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.holdingPenDataContainer).Visibility = ViewStates.Visible;
                // The approve and delete row shows only when the view model allows events to be
                // actioned.
                if (!HoldingPenViewModel.CanActionEvents)
                {
                    view.FindViewById(Resource.Id.holdingPenActionsRowButtons).Visibility = ViewStates.Gone;
                }
                else
                {
                    view.FindViewById(Resource.Id.holdingPenActionsRowButtons).Visibility = ViewStates.Visible;
                }

                view.FindViewById(Resource.Id.HoldingPenSummaryList).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.holdingPenBlankSlate).Visibility = ViewStates.Gone;
            }
            else if (_canShowEmptyContainer)
            {
                view.FindViewById(Resource.Id.holdingPenLoaderView).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.holdingPenDataContainer).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.HoldingPenSummaryList).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.holdingPenBlankSlate).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.holdingPenActionsRowButtons).Visibility = ViewStates.Gone;
                // An empty pen has nothing to act on, so action mode is switched off through the
                // path that brackets the change with the view model calls.
                ActionSwitchChangeNoRefresh(false);

                var emptyImageView = view.FindViewById<ImageView>(Resource.Id.holdingPenEmptyImage);

                // The awaiting-connection slate uses the blue tint and connection icon; a plain
                // empty pen uses the grey holding pen icon and its own message.
                if (_shouldShowAwaitingConnection)
                {
                    emptyImageView.SetColorFilter(Resources.GetColor(Resource.Color.mid_blue));
                    emptyImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ico_awaiting_connection));
                    view.FindViewById<TextView>(Resource.Id.holdingPenEmptyMessage).Text = HoldingPenViewModel.AwaitingConnectionMessage;
                }
                else
                {
                    emptyImageView.SetColorFilter(Resources.GetColor(Resource.Color.base_grey));
                    emptyImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ico_holding_pen_active));
                    view.FindViewById<TextView>(Resource.Id.holdingPenEmptyMessage).Text = HoldingPenViewModel.HoldingPenEmptyMessage;
                }
            }
            else
            {
                ShowHoldingPenSpinnerView();
            }
        }

        /// <summary>
        /// Showing the loader always leaves action mode first, so the switch is off whenever the
        /// list is hidden.
        /// </summary>
        private void ShowHoldingPenSpinnerView()
        {
            ActionSwitchChangeNoRefresh(false);
            view.FindViewById(Resource.Id.holdingPenLoaderView).Visibility = ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.retrieveHoldingPenLoadingText).Text = HoldingPenViewModel.RetrievingMessage;
            view.FindViewById(Resource.Id.holdingPenDataContainer).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Mirrors BindHoldingPenUI for recent activity, using the recent activity view model's
        /// IsHoldingPenRefreshing check. There is no action mode early return here.
        /// </summary>
        private void BindRecentActivityUI(bool force)
        {
            if (!RecentActivityViewModel.IsHoldingPenRefreshing)
            {
                ThreadPool.QueueUserWorkItem(w => RecentActivityViewModel.LoadBackgroundRecentActivities(force));
            }

            if (!RecentActivityViewModel.HasLoadedRecentActivityEvents)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    ShowRecentActivitySpinnerView();
                });
            }
        }

        /// <summary>
        /// Works like HoldingPenViewModel_ItemsChanged but for the recent activity adapter, and
        /// there are no buttons to update afterwards.
        /// </summary>
        private void RecentActivityViewModel_ItemsChanged(bool dataUpdated)
        {
            _activity.SafeRunOnUiThread(() =>
            {
                if (dataUpdated)
                {
                    if (_recentActivityAdapter == null)
                    {
                        _recentActivityAdapter = new RecentActivitySummaryListAdapter(_activity, RecentActivityViewModel.RecentActivityEventModels, RecentActivity_ItemClicked);
                        RecentActivityList.SetAdapter(_recentActivityAdapter);
                    }
                    else
                    {
                        _recentActivityAdapter.SetData(RecentActivityViewModel.RecentActivityEventModels);
                    }

                }
                else
                {
                    _recentActivityAdapter.NotifyDataSetChanged();
                }
                UpdateRecentActivityUIState();
            });
        }

        /// <summary>
        /// The Transitioning check comes before CanViewEvent, so a tap on an event that cannot be
        /// viewed neither opens anything nor sets the flag.
        /// </summary>
        private void RecentActivity_ItemClicked(RecentActivityHomeModel model)
        {
            if (Transitioning)
            {
                return;
            }
            if (RecentActivityViewModel.CanViewEvent(model))
            {
                Transitioning = true;

                Host.TabWidget.Enabled = false;
                Host.CurrentTab = (int) HoldingPenTab.RecentActivity;

                RecentActivityViewModel.ViewEvent(model);
                var intent = new Intent(_activity, typeof(RecentActivityEventDataActivity));
                _activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Follows the same three-way choice as UpdateHoldingPenUIState. The awaiting-connection
        /// text comes from the holding pen view model, and a plain empty list hides the image
        /// instead of changing it.
        /// </summary>
        private void UpdateRecentActivityUIState()
        {
            if (!RecentActivityViewModel.HasLoadedRecentActivityEvents)
            {
                return;
            }
            
            view.FindViewById<TextView>(Resource.Id.recentActivityHeaderText).Text = RecentActivityViewModel.RecentActivtyDownloadedMessage;


            if (RecentActivityViewModel.HasAnyRecentActivityEvents)
            {
                view.FindViewById(Resource.Id.recentActivityLoaderView).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.recentActivityDataContainer).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.RecentActivitySummaryListView).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.recentActivityEventListBlankSlate).Visibility = ViewStates.Gone;
            }
            else if (_canShowRecentActivityEmptyContainer)
            {
                view.FindViewById(Resource.Id.recentActivityLoaderView).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.recentActivityDataContainer).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.RecentActivitySummaryListView).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.recentActivityEventListBlankSlate).Visibility = ViewStates.Visible;

                var emptyImageView = view.FindViewById<ImageView>(Resource.Id.recentActivityEmptyImage);

                if (_shouldShowAwaitingConnection)
                {
                    emptyImageView.Visibility = ViewStates.Visible;
                    emptyImageView.SetColorFilter(Resources.GetColor(Resource.Color.mid_blue));
                    emptyImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ico_awaiting_connection));
                    view.FindViewById<TextView>(Resource.Id.recentActivityEmptyMessage).Text = HoldingPenViewModel.AwaitingConnectionMessage;
                }
                else
                {
                    emptyImageView.Visibility = ViewStates.Gone;
                    view.FindViewById<TextView>(Resource.Id.recentActivityEmptyMessage).Text = RecentActivityViewModel.RecentActivityEmptyMessage;
                }
            }
            else
            {
                ShowRecentActivitySpinnerView();
            }
        }

        /// <summary>
        /// Unlike the holding pen spinner, this does not touch the action switch.
        /// </summary>
        private void ShowRecentActivitySpinnerView()
        {
            view.FindViewById(Resource.Id.recentActivityLoaderView).Visibility = ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.recentActivityLoadingText).Text = RecentActivityViewModel.RetrievingMessage;
            view.FindViewById(Resource.Id.recentActivityDataContainer).Visibility = ViewStates.Gone;
        }

        
    }
}
