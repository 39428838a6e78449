/*
 * Hosts the home screen: it swaps a section fragment into a container, loads the selected herd and
 * farm through HomeViewModel, and keeps the side menu, outage banner and menu badge in step.
 * OnCreate wires the buttons and lists. OnResume checks for a sign in, subscribes to download,
 * banner, badge and load events, and then either starts a herd load or shows the section; OnPause
 * removes the same handlers. The herd load's completion event rebuilds the fragment, the menu and
 * the onboarding prompt. Section changes go through SwitchApplication and ShowSection, which pick
 * a fragment type by naming convention.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities.SelectMore;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Fragments;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The home screen: shows the current section (the home tiles, calving, mating, ...) as a fragment, loads the
    /// chosen herd, and has the side menu (herd choice, wand, sync detail, settings) and the sync button.
    /// </summary>
    [Activity(Label = "Home", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HomeActivity : SyncButtonBaseActivity
    {
        /// <summary>How the flow that came back home ended.</summary>
        public enum ResolutionType
        {
            Completed,
            Deleted,
            Refresh
        }

        /// <summary>
        /// Intent extra key that holds a ResolutionType as an int. ReadResolution treats an absent
        /// extra as no resolution.
        /// </summary>
        public const string ResolutionTypeExtra = "ResolutionType";

        /// <summary>
        /// These are the fragment in the container and the section it was made for. ShowSection
        /// compares the section to skip a rebuild, and clearing the section forces a new fragment.
        /// </summary>
        private BaseSectionFragment _currentFragment;
        private MindaSection? _currentFragmentSection;
        private GenericModalViewWithImageDialog _onboardingModal;
        /// <summary>
        /// Herds and sections are held in the same order as the side menu's list rows, so a list
        /// click position indexes straight into them. Both stay empty until BindSideMenu first
        /// runs.
        /// </summary>
        private Herd[] _menuHerds = new Herd[0];
        private MindaSection[] _menuSections = new MindaSection[0];

        public HomeViewModel ViewModel { get; set; }

        public SideMenuViewModel SideMenuViewModel { get; set; }

        public GenericModalWithImageViewModel ModalViewModel { get; set; }

        public AndroidItemBadgeHelper BadgeHelper { get; set; }

        /// <summary>
        /// Read from the launching intent in OnCreate and from each new intent; null when the extra
        /// is missing.
        /// </summary>
        public ResolutionType? LastFlowResolution { get; private set; }

        /// <summary>Set by a section while it opens another screen, so that a second tap does nothing.</summary>
        public bool Transitioning { get; set; }

        public bool IsMenuOpen => SlidingPane.IsOpen;

        public bool OnboardingModalIsShowing => _onboardingModal?.IsShowing == true;

        #region Views

        private ExtendedSlidingPaneLayout SlidingPane => FindViewById<ExtendedSlidingPaneLayout>(Resource.Id.home_sliding_pane);
        private TextView TitleText => FindViewById<TextView>(Resource.Id.home_title);
        private View LoadingView => FindViewById(Resource.Id.loadingView);
        private TextView OutageBanner => FindViewById<TextView>(Resource.Id.outage_banner);
        private View MenuBadge => FindViewById(Resource.Id.menu_badge);
        private ListView HerdsList => FindViewById<ListView>(Resource.Id.side_menu_herds);
        private ListView SectionsList => FindViewById<ListView>(Resource.Id.side_menu_sections);

        #endregion

        #region Life cycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Home);
            LastFlowResolution = ReadResolution(Intent);

            // The handlers are wired here, and the lists' handlers read the arrays at click time.
            // They therefore keep working after BindSideMenu replaces the arrays.
            FindViewById(Resource.Id.menu_button).Click += (s, e) => ToggleMenu();
            FindViewById(Resource.Id.side_menu_wand).Click += (s, e) => ShowWandDialog();
            FindViewById(Resource.Id.side_menu_sync_detail).Click += (s, e) => StartFromMenu(typeof(SyncDetailActivity));
            FindViewById(Resource.Id.side_menu_settings).Click += (s, e) => StartFromMenu(typeof(SettingsActivity));
            HerdsList.ItemClick += (s, e) => ChooseHerd(_menuHerds[e.Position]);
            SectionsList.ItemClick += (s, e) => ChooseSection(_menuSections[e.Position]);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Replacing Intent keeps later reads of it in step with the intent that brought this
            // existing activity back.
            Intent = intent;
            LastFlowResolution = ReadResolution(intent);
        }

        protected override void OnResume()
        {
            // The flags are cleared and interaction re-enabled before anything else. A screen left
            // through StartFromMenu or a section transition then accepts taps again on return.
            ChangingActivity = false;
            Transitioning = false;
            EnableInteraction();

            base.OnResume();

            // This is checked before any handler is subscribed, so a signed-out session goes to
            // sign in without loading anything.
            if (Settings.AccessToken == null)
            {
                // Signed out (from settings): back to sign in
                StartActivity(new Intent(this, typeof(SignInActivity)));
                Finish();
                return;
            }

            // Every handler subscribed here is removed in OnPause, so these events reach the
            // screen only between resume and pause.
            MindaApplication.DownloadService.RefreshStart += DownloadService_RefreshStart;
            MindaApplication.DownloadService.RefreshFail += DownloadService_RefreshFail;
            MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;
            MindaApplication.DownloadService.Suspended += DownloadService_Suspended;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI += UpdateOutageBanner;
            MindaApplication.RefreshBadges += RefreshMenuBadges;
            ViewModel.AnimalsLoadComplete += ViewModel_AnimalsLoadComplete;
            ViewModel.PaddocksLoadComplete += ViewModel_PaddocksLoadComplete;

            if (MindaApplication.DownloadService.IsSyncing)
            {
                AnimateSync();
            }

            BindSideMenu();
            UpdateOutageBanner();

            if (ViewModel.ShouldLoadPaddocks)
            {
                ViewModel.SelectFarm(Settings.SelectedFarmID.Value, MindaApplication.ConnectivityService.IsConnected);
            }

            // When the herd's animals still need loading, the section waits for
            // ViewModel_AnimalsLoadComplete. Otherwise the section and the onboarding prompt show
            // at once.
            if (ViewModel.ShouldLoadAnimals)
            {
                LoadHerd(Settings.SelectedHerdBPNumber);
            }
            else
            {
                ShowSection();
                ShowNotificationOnboarding();
            }
        }

        protected override void OnPause()
        {
            MindaApplication.DownloadService.RefreshStart -= DownloadService_RefreshStart;
            MindaApplication.DownloadService.RefreshFail -= DownloadService_RefreshFail;
            MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;
            MindaApplication.DownloadService.Suspended -= DownloadService_Suspended;
            MindaApplication.MindaAndroidNotificationComponent.RefreshBannerUI -= UpdateOutageBanner;
            MindaApplication.RefreshBadges -= RefreshMenuBadges;
            ViewModel.AnimalsLoadComplete -= ViewModel_AnimalsLoadComplete;
            ViewModel.PaddocksLoadComplete -= ViewModel_PaddocksLoadComplete;

            base.OnPause();
        }

        public override void OnBackPressed()
        {
            // Back closes an open menu first, then gives the fragment a chance to handle it; when
            // the fragment handles it, nothing more happens. Failing both, a section whose
            // fragment type differs from Lookup's returns to Lookup, and only from there does back
            // leave the activity. Types are compared rather than sections, so a section without
            // its own fragment, which already shows the Lookup fragment, counts as home.
            if (IsMenuOpen)
            {
                SlidingPane.ClosePane();
            }
            else if (_currentFragment?.OnBackPressed() == true)
            {
            }
            else if (FragmentTypeFor(ViewModel.CurrentApplication) != FragmentTypeFor(MindaSection.Lookup))
            {
                SwitchApplication(MindaSection.Lookup);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private static ResolutionType? ReadResolution(Intent intent)
        {
            // -1 stands for a missing extra. Any value of zero or more is cast to ResolutionType,
            // so 2 reads as Refresh.
            var value = intent.GetIntExtra(ResolutionTypeExtra, -1);
            return value < 0 ? (ResolutionType?)null : (ResolutionType)value;
        }

        #endregion

        #region Sections

        /// <summary>Shows the section the user picked (a home tile or the side menu).</summary>
        public void SwitchApplication(MindaSection section)
        {
            ViewModel.CurrentApplication = section;
            // The session's selected tab is cleared on every section switch.
            Session.SelectedFragmentTab = null;
            ShowSection();
        }

        private void ShowSection()
        {
            var section = ViewModel.CurrentApplication;
            TitleText.Text = ViewModel.NavigationTitle;

            // The fragment is kept when it was made for this same section.
            // ViewModel_AnimalsLoadComplete clears the stored section to force a fresh fragment.
            if (_currentFragment != null && _currentFragmentSection == section)
            {
                return;
            }

            var fragmentType = FragmentTypeFor(section);
            if (fragmentType == null)
            {
                return;
            }

            // A new instance is created by reflection from the resolved type and replaces whatever
            // fragment the container held.
            _currentFragment = (BaseSectionFragment)Activator.CreateInstance(fragmentType);
            _currentFragmentSection = section;
            FragmentManager.BeginTransaction().Replace(Resource.Id.home_section_container, _currentFragment).Commit();
        }

        /// <summary>
        /// The fragment that shows a section: the section's name followed by "Fragment" (the calving schedule is a
        /// tab of calving); the home tiles for the rest.
        /// </summary>
        private static Type FragmentTypeFor(MindaSection section)
        {
            // Fragment types are found by name in this assembly, within the fragments' namespace.
            // Calving gives "CalvingFragment", CalvingSchedule reuses that name, and a name with
            // no matching type falls back to LookupFragment.
            var name = section == MindaSection.CalvingSchedule ? MindaSection.Calving.ToString() : section.ToString();
            var fragmentNamespace = typeof(BaseSectionFragment).Namespace;

            return typeof(HomeActivity).Assembly.GetType($"{fragmentNamespace}.{name}Fragment")
                ?? typeof(HomeActivity).Assembly.GetType($"{fragmentNamespace}.{MindaSection.Lookup}Fragment");
        }

        public void EnableFragmentInteraction()
        {
            EnableInteraction();
        }

        public void DisableFragmentInteraction()
        {
            DisableInteraction();
        }

        #endregion

        #region Herd

        private void ChooseHerd(Herd herd)
        {
            SlidingPane.ClosePane();

            // Choosing the herd that is already loaded only closes the menu. Choosing another herd
            // resets the section to Lookup before loading.
            if (herd.AnimalGroupBPNumber == ViewModel.CurrentHerd?.AnimalGroupBPNumber)
            {
                return;
            }

            ViewModel.CurrentApplication = MindaSection.Lookup;
            LoadHerd(herd.AnimalGroupBPNumber);
        }

        /// <summary>Loads the herd's animals (downloading them the first time); the section shows when they are in.</summary>
        private void LoadHerd(string animalGroupBPNumber)
        {
            LoadingView.Visibility = ViewStates.Visible;
            ViewModel.SelectHerd(animalGroupBPNumber);
        }

        private void ViewModel_AnimalsLoadComplete(object sender, AnimalsLoadedEventArgs e)
        {
            // The load event is marshalled onto the UI thread before any view is touched.
            SafeRunOnUiThread(() =>
            {
                LoadingView.Visibility = ViewStates.Gone;

                // A failed load shows the failure dialog but still carries on to rebuild the
                // screen.
                if (!e.AnimalsLoaded)
                {
                    SyncButtonViewModel.DownloadingAnimalsFailedDialog.Build(this).Show();
                }

                // Clearing the stored section makes ShowSection build a new fragment even when the
                // section is unchanged, so the fragment reflects the newly loaded herd.
                _currentFragmentSection = null;
                ShowSection();
                BindSideMenu();
                ShowNotificationOnboarding();
            });
        }

        private void ViewModel_PaddocksLoadComplete(object sender, PaddocksLoadedEventArgs e)
        {
            // Only a failed paddock load reacts here, with a dialog shown on the UI thread.
            if (e.Error)
            {
                SafeRunOnUiThread(() => SyncButtonViewModel.DownloadingPaddocksFailedDialog.Build(this).Show());
            }
        }

        #endregion

        #region Side menu

        private void ToggleMenu()
        {
            if (IsMenuOpen)
            {
                SlidingPane.ClosePane();
            }
            else
            {
                // The menu is rebuilt before it opens, so the herds, sections and badges are
                // current.
                BindSideMenu();
                SlidingPane.OpenPane();
            }
        }

        private void BindSideMenu()
        {
            // The herd list is reloaded from the view model each time. The row whose number
            // matches the current herd's number is checked, and with no match no row is checked.
            SideMenuViewModel.LoadHerdsAndFarms();
            _menuHerds = SideMenuViewModel.AvailableHerds.ToArray();

            FindViewById<TextView>(Resource.Id.side_menu_username).Text = SideMenuViewModel.Username;
            HerdsList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.simple_list_row, _menuHerds.Select(h => h.DisplayName).ToArray());

            var current = Array.FindIndex(_menuHerds, h => h.AnimalGroupBPNumber == ViewModel.CurrentHerd?.AnimalGroupBPNumber);
            if (current >= 0)
            {
                HerdsList.SetItemChecked(current, true);
            }

            // Sections are the enabled herd sections followed by the enabled farm sections, kept
            // where the session enables them, with Lookup put first. For example, two herd
            // sections and one farm section, all enabled, give four rows with Lookup at index 0.
            _menuSections = FeatureManager.EnabledHerdSections.Concat(FeatureManager.EnabledFarmSections)
                .Select(s => s.Section).Where(Session.ShouldEnableSection).Prepend(MindaSection.Lookup).ToArray();
            SectionsList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.simple_list_row, _menuSections.Select(s => s.Description()).ToArray());

            RefreshMenuBadges();
        }

        /// <summary>The side menu's sections: the chosen one's home screen replaces the current one.</summary>
        private void ChooseSection(MindaSection section)
        {
            SlidingPane.ClosePane();
            SideMenuViewModel.CurrentSection = section;
            SwitchApplication(section);
        }

        public void RefreshMenuBadges()
        {
            // The application also raises this, so the badge update is marshalled onto the UI
            // thread.
            SafeRunOnUiThread(() => BadgeHelper.UpdateMenuBadge(MenuBadge));
        }

        private void StartFromMenu(Type activityType)
        {
            // A disabled screen ignores the tap. Disabling interaction before the activity starts
            // stops a second tap from opening it twice, and OnResume re-enables interaction.
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            SlidingPane.ClosePane();
            StartActivity(new Intent(this, activityType));
        }

        /// <summary>Connects a paired EID wand, or disconnects the connected one.</summary>
        private void ShowWandDialog()
        {
            var bluetooth = MindaApplication.BluetoothService;

            // With a wand connected, the dialog offers only to disconnect it. Its title is the
            // device name followed by the lower-cased connected status, and confirming sets no
            // device.
            if (bluetooth.WandConnectionStatus == WandConnectionStatus.Connected)
            {
                var disconnect = SideMenuViewModel.DisconnectBluetoothWandDialog;
                disconnect.Title = $"{bluetooth.SelectedDeviceName} {WandConnectionStatus.Connected.Description().ToLowerInvariant()}";
                disconnect.Build(this, (s, e) => bluetooth.SetDevice(null)).Show();
                return;
            }

            var devices = bluetooth.GetDevices();
            // Paired device names come first and the add-new entry last. With two devices, indexes
            // 0 and 1 pick a device and index 2 opens the pairing prompt, whose confirmation leads
            // to the system Bluetooth settings.
            var items = devices.Select(d => d.Name).Append(SideMenuViewModel.AddNewWandText).ToArray();

            new AlertDialog.Builder(this)
                .SetTitle(devices.Any() ? SideMenuViewModel.SelectWandDialogTitle : SideMenuViewModel.NoWandsDialogTitle)
                .SetItems(items, (s, e) =>
                {
                    if (e.Which < devices.Count)
                    {
                        bluetooth.SetDevice(devices[e.Which]);
                    }
                    else
                    {
                        SideMenuViewModel.PairBluetoothWandDialog.Build(this, (ps, pe) =>
                            StartActivity(new Intent(global::Android.Provider.Settings.ActionBluetoothSettings))).Show();
                    }
                })
                .SetNegativeButton(SideMenuViewModel.CancelButtonText, (EventHandler<DialogClickEventArgs>)null)
                .Show();
        }

        #endregion

        #region Banners and onboarding

        private void UpdateOutageBanner()
        {
            SafeRunOnUiThread(() =>
            {
                // The view model refreshes its outage state first. The banner then takes its
                // message and is hidden when there are no outage notifications.
                ViewModel.UpdateOutageNotificationsBanner();
                OutageBanner.Text = ViewModel.OutageBannerMessage;
                OutageBanner.Visibility = ViewModel.HasOutageNotifications ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>Asks once whether the user wants notifications.</summary>
        private void ShowNotificationOnboarding()
        {
            // The prompt is skipped when it was already seen, when one is showing, or before a
            // herd is loaded. ViewModel_AnimalsLoadComplete calls this again once a herd is in.
            if (ViewModel.HasSeenNotificationOnboarding || OnboardingModalIsShowing || ViewModel.CurrentHerd == null)
            {
                return;
            }

            _onboardingModal = new GenericModalViewWithImageDialog();
            _onboardingModal.Create(Resource.Drawable.notification_settings, ModalViewModel.NotificationOnboardViewModel,
                (s, e) =>
                {
                    // Accepting records the choice and opens the notification settings; declining
                    // only records the choice.
                    ViewModel.OnBoardPositiveClick();
                    StartActivity(new Intent(this, typeof(NotificationSettingsActivity)));
                },
                (s, e) => ViewModel.OnBoardNegativeClick());
        }

        #endregion

        #region Sync

        protected override void DownloadService_RefreshSuccess()
        {
            // After a successful sync, the menu, the banner and the current fragment are refreshed
            // from the new data on the UI thread.
            SafeRunOnUiThread(() =>
            {
                FinishSync();
                BindSideMenu();
                UpdateOutageBanner();
                _currentFragment?.Bind();
            });
        }

        #endregion
    }
}
