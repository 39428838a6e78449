/*
 * Base activity for the screens of an event workflow. OnCreate inflates the layout given to the
 * constructor, finds the Back/Next/Done buttons, and wires the home banner and the animal header.
 * It then calls Initialise, which builds the wand banner's blink timer. OnResume subscribes to
 * wand connection changes and refreshes the banners, the header and the Next label; OnPause undoes
 * the subscription and stops the timer, so the two must stay paired. Going home runs through an
 * optional confirmation dialog into ClearToTileScreen, which drops unfinished group, batch and
 * NaitOnly state held in Session before returning home. GetNextScreen and NavigateToScreen chain
 * the steps, carrying the IsEdit flag from one screen to the next.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Services;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Android.Utils;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Subclasses pass their layout id to the constructor and supply ScreenTitle; the layout must
    /// contain every view id looked up below.
    /// </summary>
    public abstract class WorkflowStepBaseActivity : MindaNoTitleBaseActivity
    {
        protected abstract string ScreenTitle { get; }
        /// <summary>
        /// Read in both OnCreate and OnResume; when false, OnResume hides the animal label instead
        /// of filling it.
        /// </summary>
        protected virtual bool ShowAnimalHeader => true;

        public Button Next { get; private set; }
        public Button Done { get; private set; }
        public Button Back { get; private set; }

        /// <summary>
        /// Sent as the TAB_INDEX extra when the animal header is tapped, choosing which tab
        /// ViewAnimalActivity opens on.
        /// </summary>
        protected virtual DORVIREN.MINDAMobile.Core.ViewModels.Tab ApsTab => DORVIREN.MINDAMobile.Core.ViewModels.Tab.Summary;

        public bool IsEdit { get; private set; }

        public virtual string LookupTrackingLabel
        {
            get { return ScreenTitle; }
        }

        /// <summary>
        /// Passed to CustomNavigationHelper.GetNextScreen, so edit mode and temp-tag resolution can
        /// skip screens a new event would visit.
        /// </summary>
        protected virtual bool CanSkipNavigationScreens
        {
            get { return IsEdit || Session.IsResolvingTempTag; }
        }

        /// <summary>
        /// The wand banner is shown only when both this and the service's ShouldShowBanner are
        /// true.
        /// </summary>
        protected virtual bool ShowWandStatusBanner => false;
        /// <summary>
        /// Interval in milliseconds; each tick swaps between two colours, so one full on/off cycle
        /// while connecting takes 1000 ms.
        /// </summary>
        public readonly int WandBannerConnectingBlinkSpeed = 500;

        /// <summary>
        /// Created in Initialise and started only for the Connecting status; BannerBlinkState picks
        /// the colour for the next tick.
        /// </summary>
        public Timer WandBannerBlinkTimer;
        public bool BannerBlinkState = true;

        public AndroidBluetoothService MindaBluetoothService => MindaApplication.BluetoothService;

        public bool IsResolvingEidScan { get; set; }
        protected virtual bool EidScanningBlocked => IsResolvingEidScan;

        /// <summary>
        /// ForceHideDiscard suppresses the home dialog and also stops ClearToTileScreen deleting
        /// the NaitOnly event. ForceShowDiscard is copied into Session on resume. ForceHideBanner
        /// is read only in OnCreate, so it must be set before then.
        /// </summary>
        protected bool ForceHideDiscard;
        protected bool ForceShowDiscard;
        protected bool ForceHideBanner;

        /// <summary>
        /// These look the view up again on each access, so they return null until SetContentView
        /// has run.
        /// </summary>
        protected LinearLayout WandBanner => FindViewById<LinearLayout>(Resource.Id.bluetooth_banner);
        protected ImageView WandBannerIcon => FindViewById<ImageView>(Resource.Id.wand_banner_icon);
        protected TextView WandBannerText => FindViewById<TextView>(Resource.Id.wand_banner_text);
        protected LinearLayout HomeNavigationBanner => FindViewById<LinearLayout>(Resource.Id.home_navigation_banner);
        protected Button HomeNavigationButton => FindViewById<Button>(Resource.Id.home_navigation_button);
        protected TextView HomeNavigationText => FindViewById<TextView>(Resource.Id.home_navigation_text);


        protected DiscardEventViewModel HomeDiscardViewModel = new DiscardEventViewModel();

        protected bool IsSavedActivity;

        /// <summary>
        /// True if any condition holds, unless ForceHideDiscard. For example, with no animal
        /// events, no NaitOnly event, Lookup as the previous section, no edit and no forced flag,
        /// it is false and tapping home clears at once without a dialog.
        /// </summary>
        protected bool ShowHomeDiscardDialog => (HomeDiscardViewModel.AnimalEventCount > 0 ||
                Session.CurrentNaitOnlyEvent != null ||
                Settings.PreviousSection == MindaSection.WorkflowOptions ||
                IsEdit || Session.ForceHomeNavigationDiscard)
            && !ForceHideDiscard;

        private AssociatedCow _currentAnimal;
        protected TextView _eventAnimalLabel => FindViewById<TextView>(Resource.Id.eventAnimalLabel);
        private readonly int _layoutId;

        protected WorkflowStepBaseActivity(int layoutId)
        {
            _layoutId = layoutId;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Read before any navigation so NavigateToScreen can forward the same value to the
            // next step.
            IsEdit = Intent.GetBooleanExtra("IsEdit", false);

            SetContentView(_layoutId);

            // Set up the title text
            FindViewById<TextView>(Resource.Id.titleText).Text = ScreenTitle;

            Back = FindViewById<Button>(Resource.Id.action_back);
            Next = FindViewById<Button>(Resource.Id.action_next);
            Done = FindViewById<Button>(Resource.Id.action_done);

            // Only Back gets a handler here; Next and Done are only looked up.
            Back.Click += BackButton_Click;

            // Holding pen edits and ForceHideBanner hide the home banner; otherwise both the
            // button and its label go to HomeNavigation_Click.
            if (!IsEditingHoldingPenEvent && !ForceHideBanner)
            {

                HomeNavigationBanner.Visibility = ViewStates.Visible;
                HomeNavigationButton.Click += HomeNavigation_Click;
                HomeNavigationText.Enabled = true;
                HomeNavigationText.Click += HomeNavigation_Click;
            }
            else
            {
                HomeNavigationBanner.Visibility = ViewStates.Gone;
            }

            // Setting up the header marks AnimalIdHeaderIsSetup, so OnResume does not attach a
            // second click handler.
            if (ShowAnimalHeader)
            {
                SetupAnimalIdHeader();
            }

            // Runs after the views are found, so overrides can use the buttons and banners.
            Initialise();
        }

        protected override void OnResume()
        {
            // The first resume of a saved activity sets ForceHomeNavigationSaved, which switches
            // the home dialog to its saved variant. It also sets ForceShowDiscard so the next
            // block forces the dialog on.
            if (IsSavedActivity && !Session.ForceHomeNavigationSaved)
            {
                ForceShowDiscard = true;
                Session.ForceHomeNavigationSaved = true;
            }

            if (ForceShowDiscard && !Session.ForceHomeNavigationDiscard)
            {
                Session.ForceHomeNavigationDiscard = ForceShowDiscard;
            }

            // Buttons may have been disabled before another activity started; coming back
            // re-enables them.
            ChangingActivity = false;
            EnableInteraction();


            // Events report only later changes, so the banner is also drawn at once from the
            // current status.
            MindaBluetoothService.WandConnectionStatusChangedEvent += WandConnectionStatusChanged;
            UpdateBluetoothBanner(MindaBluetoothService.SelectedDeviceName, MindaBluetoothService.WandConnectionStatus);

            base.OnResume();

            // Empty hook run after base.OnResume, for subclasses to restore their input state.
            SetInputState();

            if (ShowAnimalHeader)
            {
                if (!AnimalIdHeaderIsSetup)
                {
                    SetupAnimalIdHeader();
                }
                UpdateAnimalHeader();
            }
            else
            {
                HideAnimalHeader();
            }

            // Looked up with errorIfNotFound false. In edit mode, when the following step is a
            // summary activity, Next is relabelled "Done" because NavigateToScreen will clear back
            // to that summary.
            var nextScreen = GetNextScreen(false);
            if (nextScreen != null)
            {
                var nextActivityType = ActivityNavigationHelper.GetActivityTypeForEventScreen(nextScreen.Value);
                if (nextActivityType != null && IsEdit && typeof(IEventSummaryActivity).IsAssignableFrom(nextActivityType))
                {
                    Next.Text = "Done";
                }
            }
        }

        protected override void OnPause()
        {
            // Balances the subscription in OnResume; without it a paused screen keeps handling
            // wand events and each resume adds another handler.
            MindaBluetoothService.WandConnectionStatusChangedEvent -= WandConnectionStatusChanged;
            WandBannerBlinkTimer?.Stop();
            base.OnPause();
        }

        protected virtual void BackButton_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// System back is ignored while Back is disabled, so DisableInteraction blocks it too;
        /// otherwise it goes through BackButton_Click so overrides apply.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!Back.Enabled)
            {
                return;
            }
            BackButton_Click(this, new EventArgs());
        }

        protected void HomeNavigation_Click(object sender, EventArgs e)
        {
            // The InteractionEnabled check stops repeated taps while a dialog or navigation is
            // pending. Both dialogs confirm the same way and differ only in their content;
            // EnableInteraction is passed as the last callback.
            if (InteractionEnabled)
            {
                if (ShowHomeDiscardDialog)
                {
                    SafeRunOnUiThread(() =>
                    {
                        if (Session.ForceHomeNavigationSaved)
                        {
                            DialogContentHelper.Build(
                                HomeDiscardViewModel.NavigateHomeSavedConfirmationDialog,
                                this,
                                (s, a) =>
                                {
                                    HomeDiscardViewModel.LogUserConfirmedNavigateHomeDeleteFromDialog(
                                        "Home Navigation");
                                    ClearToTileScreen();
                                },
                                null,
                                EnableInteraction).Show();
                        }
                        else
                        {
                            DialogContentHelper.Build(
                                HomeDiscardViewModel.NavigateHomeDeleteConfirmationDialog,
                                this,
                                (s, a) =>
                                {
                                    HomeDiscardViewModel.LogUserConfirmedNavigateHomeDeleteFromDialog(
                                        "Home Navigation");
                                    ClearToTileScreen();
                                },
                                null,
                                EnableInteraction).Show();
                        }
                    });
                }
                else
                {
                    ClearToTileScreen();
                }
            }
        }

        /// <summary>
        /// Sets IsNavagatingHome and disables the buttons before touching state. In group create
        /// mode the group being built is deleted; edit mode leaves the group alone. Otherwise the
        /// batch is emptied and the NaitOnly event deleted, except while recovering a batch or when
        /// ForceHideDiscard is set.
        /// </summary>
        private void ClearToTileScreen()
        {
            Session.IsNavagatingHome = true;
            DisableInteraction();
            Settings.CurrentSection = MindaSection.Lookup;
            Session.ForceHomeNavigationDiscard = false;
            Session.ForceHomeNavigationSaved = false;
            if (Session.CurrentGroupId != null)
            {
                if (Session.CurrentGroupMode == GroupAnimalScreenMode.Create)
                {
                    // The cast is valid because CurrentGroupId was checked for null above.
                    IoC.Get<DataContext>().Groups.Delete((Guid)Session.CurrentGroupId, Session.CurrentHerd.AnimalGroupBPNumber);
                    Session.CurrentGroupId = null;
                    Session.CurrentGroupOriginalAnimals = null;
                }
                else if (Session.CurrentGroupMode == GroupAnimalScreenMode.Edit)
                {
                }
            }
            else
            {
                //Event is not from a multi event batch, delete the events
                if (Session.CurrentEventBatchExists && !Session.IsRecoveringBatch)
                {
                    // The batch is cleared and saved empty before the reference is dropped, so its
                    // stored copy loses the events too.
                    Session.CurrentEventBatch.Events.Clear();
                    Session.CurrentEventBatch.SaveBatch();
                    Session.CurrentEventBatch = null;
                }
                Settings.PreviousSectionElement = MindaSectionElement.None;
                Settings.PreviousSection = MindaSection.Lookup;
                Session.AddEventStatus = AddEventStatus.None;

                if (Session.CurrentNaitOnlyEvent != null)
                {
                    if (!ForceHideDiscard && !IsRecoveringBatch)
                    {
                        IoC.Get<DataContext>().NaitOnly.Delete(Session.CurrentNaitOnlyEvent);
                    }

                    Session.CurrentNaitOnlyEvent = null;
                    Session.OriginalNaitOnlyEvent = null;
                }
            }

            ClearToHome();
        }

        protected virtual void Initialise()
        {
            // A System.Timers timer ticks off the UI thread, hence SafeRunOnUiThread. It is only
            // created here; UpdateBluetoothBanner starts it.
            WandBannerBlinkTimer = new Timer(WandBannerConnectingBlinkSpeed);
            WandBannerBlinkTimer.Elapsed += (s, e) =>
            {
                SafeRunOnUiThread(() =>
                {
                    // With the initial state true, the first tick shows banner_connecting and the
                    // next shows the highlight.
                    WandBanner.SetBackgroundResource(BannerBlinkState
                        ? Resource.Color.banner_connecting
                        : Resource.Color.banner_connecting_highlight);
                    BannerBlinkState = !BannerBlinkState;
                });
            };
        }

        protected virtual void SetInputState()
        {
        }

        /// <summary>
        /// Adds the three workflow buttons to the base behaviour; EnableInteractionInternal turns
        /// them back on.
        /// </summary>
        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            Back.Enabled = false;
            Done.Enabled = false;
            Next.Enabled = false;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            Back.Enabled = true;
            Done.Enabled = true;
            Next.Enabled = true;
        }

        public override void ClearToHome(int? selectedFragmentTab = null, HomeActivity.ResolutionType? resolutionType = null)
        {
            // Marked before the base call so the activity counts as changing while home is shown.
            ChangingActivity = true;
            base.ClearToHome(selectedFragmentTab, resolutionType);
        }

        /// <summary>
        /// Does nothing unless a herd audit element was recorded. It opens
        /// HerdAuditIDFoundActivity, or HerdAuditNotInGroupActivity for that element. ClearTop with
        /// SingleTop reuses an existing instance, and the recorded section is reset afterwards.
        /// </summary>
        public virtual void ClearToHerdAudit()
        {
            if (Settings.PreviousSectionElement == MindaSectionElement.None)
            {
                return;
            }

            ChangingActivity = true;
            var intent = new Intent(ApplicationContext, typeof(HerdAuditIDFoundActivity));
            if (Settings.PreviousSectionElement == MindaSectionElement.HerdAuditNotInGroup
            )
            {
                intent = new Intent(ApplicationContext, typeof(HerdAuditNotInGroupActivity));
            }

            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Settings.PreviousSection = MindaSection.Lookup;
            Settings.PreviousSectionElement = MindaSectionElement.None;
        }


        /// <summary>
        /// Uses a 100 ms delay by default.
        /// </summary>
        public virtual void ShowKeyboard(View pView) => ShowKeyboard(pView, 100);
        /// <summary>
        /// The delay sleeps on a thread pool thread so the UI thread is not blocked; the keyboard
        /// is shown and the view focused on the UI thread afterwards.
        /// </summary>
        public void ShowKeyboard(View pView, int timeout)
        {
            if (pView == null)
            {
                return;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                System.Threading.Thread.Sleep(timeout); // x00ms delay before showing the keyboard
                SafeRunOnUiThread(() =>
                {
                    var inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
                    inputManager.ShowSoftInput(pView, ShowFlags.Implicit);
                    pView.RequestFocus();
                });
            });
        }

        /// <summary>
        /// Returns early for a null view or one with no window token. Focus is cleared even if the
        /// input manager cannot be found.
        /// </summary>
        public void HideKeyboard(View view, HideSoftInputFlags flags = 0)
        {
            if (view?.WindowToken == null)
            {
                return;
            }

            SafeRunOnUiThread(() =>
            {
                var inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
                if (inputManager == null)
                {
                    LogHelper.Error(nameof(HideKeyboard),
                        "Input method manger null");
                }
                else
                {
                    inputManager.HideSoftInputFromWindow(view.WindowToken, flags);
                }

                view.ClearFocus();
            });
        }

        /// <summary>
        /// Picks the event's only associated animal. Failing that, if the batch holds exactly one
        /// event, it takes that event's first animal. For example, an event with two animals and a
        /// one-event batch takes the batch's animal. A found animal without identifiers shows a
        /// plain "Animal" label; none found hides the label.
        /// </summary>
        protected virtual void UpdateAnimalHeader()
        {
            _currentAnimal = null;
            var animals = Session.CurrentEvent?.AssociatedAnimals;
            var batch = Session.CurrentEventBatch?.Events;
            if (animals?.Count == 1)
            {
                _currentAnimal = animals.First();
            }
            else if (batch?.Count == 1)
            {
                _currentAnimal = batch?.FirstOrDefault()?.AssociatedAnimals?.FirstOrDefault();
            }

            if (_currentAnimal != null && _currentAnimal.AnimalIdentifiers != null)
            {
                _eventAnimalLabel.Visibility = ViewStates.Visible;
                _eventAnimalLabel.Text = $"🔍 Animal {_currentAnimal.AnimalIdentifiers}";
            }
            else if (_currentAnimal != null && _currentAnimal.AnimalIdentifiers == null)
            {
                _eventAnimalLabel.Visibility = ViewStates.Visible;
                _eventAnimalLabel.Text = $"🔍 Animal";
            }
            else
            {
                HideAnimalHeader();
            }
        }

        protected void HideAnimalHeader()
        {
            if (_eventAnimalLabel != null)
            {
                _eventAnimalLabel.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The lambda reads _currentAnimal at click time, so it follows whichever animal the latest
        /// UpdateAnimalHeader chose.
        /// </summary>
        protected virtual void SetupAnimalIdHeader() => SetupAnimalIdHeader(() => _currentAnimal.AnimalKey.ToString());

        /// <summary>
        /// Each call adds another click handler, which is why AnimalIdHeaderIsSetup is tracked. A
        /// tap works only with a non-null key and interaction enabled, and it records a lookup
        /// event tagged with the event type's description, or an empty string.
        /// </summary>
        protected void SetupAnimalIdHeader(Func<string> animalKeyGetter)
        {
            _eventAnimalLabel.Clickable = true;
            _eventAnimalLabel.Click += (s, e) =>
            {
                if (animalKeyGetter() != null && InteractionEnabled)
                {
                    DisableInteraction();
                    var intent = new Intent(this, typeof(ViewAnimalActivity));
                    intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKeyGetter());
                    intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)ApsTab);
                    TroubleshootingSupportService.Instance.RecordEvent(
                        EventCategory.Lookup,
                        "Lookup animal from header",
                        (Session.CurrentEventType.HasValue ? EnumUtil.Description(Session.CurrentEventType.Value) : null) ?? "");
                    StartActivity(intent);
                }
            };

            AnimalIdHeaderIsSetup = true;
        }


        protected bool AnimalIdHeaderIsSetup;
        /// <summary>
        /// True only when the focused view is an EditText.
        /// </summary>
        protected bool TextBoxHasFocus => CurrentFocus != null && CurrentFocus is EditText;

        #region Wand banner
        /// <summary>
        /// Status events may arrive on any thread, so the banner update is moved to the UI thread.
        /// </summary>
        protected void WandConnectionStatusChanged(object sender, WandConnectionStatusChangedEventArgs e)
        {
            SafeRunOnUiThread(() =>
            {
                UpdateBluetoothBanner(e.WandName, e.NewStatus);
            });
        }

        /// <summary>
        /// The timer is stopped on every update, so it keeps blinking only while the status stays
        /// Connecting. A hidden banner returns early with its old text. Disconnected and
        /// ConnectionFailed both show Disconnected's description. Start is not null-checked, so it
        /// relies on Initialise having created the timer.
        /// </summary>
        protected void UpdateBluetoothBanner(string deviceName, WandConnectionStatus status)
        {
            if (WandBannerBlinkTimer != null)
            {
                WandBannerBlinkTimer.Stop();
            }

            if (MindaBluetoothService.ShouldShowBanner && ShowWandStatusBanner)
            {
                WandBanner.Visibility = ViewStates.Visible;
            }
            else
            {
                WandBanner.Visibility = ViewStates.Gone;
                return;
            }

            switch (status)
            {
                case WandConnectionStatus.Disconnected:
                case WandConnectionStatus.ConnectionFailed:
                    WandBannerText.Text = WandConnectionStatus.Disconnected.Description() ?? "";
                    WandBannerIcon.SetImageResource(Resource.Mipmap.wand_lightning_red);
                    WandBanner.SetBackgroundResource(Resource.Color.banner_connecting);
                    break;
                case WandConnectionStatus.Connecting:
                    WandBannerText.Text = deviceName + " " + status.Description().ToLowerInvariant();
                    WandBannerIcon.SetImageResource(Resource.Mipmap.wand_gear_orange);
                    WandBannerBlinkTimer.Start();
                    break;
                case WandConnectionStatus.Connected:
                    WandBannerText.Text = deviceName + " " + status.Description().ToLowerInvariant();
                    WandBannerIcon.SetImageResource(Resource.Mipmap.wand_lightning_green);
                    WandBanner.SetBackgroundResource(Resource.Color.banner_connecting_highlight);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns null when this activity maps to no event screen. Otherwise the helper picks the
        /// following screen, allowing skips per CanSkipNavigationScreens.
        /// </summary>
        protected EventScreen? GetNextScreen(bool errorIfNotFound = true)
        {
            var currentScreen = ActivityNavigationHelper.GetEventScreen(this, errorIfNotFound);
            if (currentScreen == null)
            {
                return null;
            }

            var nextScreen = CustomNavigationHelper.GetNextScreen(currentScreen.Value, CanSkipNavigationScreens, errorIfNotFound);
            return nextScreen;
        }

        /// <summary>
        /// A null screen or an unmapped activity type makes this a silent no-op.
        /// </summary>
        protected void NavigateToScreen(EventScreen? nextScreen)
        {
            if (nextScreen == null)
            {
                return;
            }

            var nextActivityType = ActivityNavigationHelper.GetActivityTypeForEventScreen(nextScreen.Value);
            if (nextActivityType == null)
            {
                return;
            }

            var intent = new Intent(this, nextActivityType);
            intent.PutExtra("IsEdit", IsEdit);
            // In edit mode a summary target gets ClearTop, so steps above an existing summary
            // instance are removed rather than stacked.
            if (IsEdit && typeof(IEventSummaryActivity).IsAssignableFrom(nextActivityType))
            {
                intent.AddFlags(ActivityFlags.ClearTop);
            }

            StartActivity(intent);
        }


        /// <summary>
        /// Holding pen edit state is cleared before finishing, so later screens do not see it.
        /// </summary>
        public void ExitEventFlowFromSummary()
        {
            if (IsEditingHoldingPenEvent)
            {
                Session.CurrentEditHoldingPenEvent = null;
                Session.CurrentNaitOnlyEvent = null;
                Session.CurrentNaitOnlyEventType = NaitOnlyType.None;
            }

            Finish();
        }

        /// <summary>
        /// Only the section is reset; PreviousSectionElement keeps its value.
        /// </summary>
        protected void ClearPreviousSettingsForHerdAudit()
        {
            Settings.PreviousSection = MindaSection.Lookup;
        }
    }
}
