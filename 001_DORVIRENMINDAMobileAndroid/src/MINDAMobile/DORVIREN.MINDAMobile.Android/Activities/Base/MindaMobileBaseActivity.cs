using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Base of every screen: fills the screen's injected properties (view models, settings) from the IoC container,
    /// keeps whether the user may interact with it, records the screen view and takes the user back home.
    /// </summary>
    public abstract class MindaMobileBaseActivity : Activity
    {
        private bool _destroyed;

        public ApplicationSession Session => IoC.Get<ApplicationSession>();

        public ApplicationSettings Settings { get; set; }

        public MindaMobileApplication MindaApplication => (MindaMobileApplication)Application;

        public bool InteractionEnabled { get; private set; } = true;

        /// <summary>Set while the screen is starting another one, so that interaction is not given back in between.</summary>
        public bool ChangingActivity { get; set; }

        /// <summary>Screens outside the sections (settings, sync detail) record their view without the current section.</summary>
        protected virtual bool AnalyticsNoSection => false;

        #region Life cycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            IoC.BuildUp(this);
        }

        protected override void OnResume()
        {
            base.OnResume();

            MindaApplication.CurrentActivity = this;
            MindaApplication.BluetoothService.EidScannedEvent += EidScanned;
            RecordScreenView(AnalyticsNoSection ? null : Settings.CurrentSection.GetNameForAnalytics(), Title);
        }

        protected override void OnPause()
        {
            MindaApplication.BluetoothService.EidScannedEvent -= EidScanned;

            base.OnPause();
        }

        protected override void OnDestroy()
        {
            _destroyed = true;

            if (MindaApplication.CurrentActivity == this)
            {
                MindaApplication.CurrentActivity = null;
            }

            base.OnDestroy();
        }

        /// <summary>An EID read by the wand while this screen is in front.</summary>
        protected virtual void EidScanned(object sender, EidScannedEventArgs e)
        {
        }

        protected virtual void RecordScreenView(string section, string name)
        {
            TroubleshootingSupportService.Instance.RecordScreenView(section, name, this);
        }

        #endregion

        #region Interaction

        /// <summary>Runs the action on the UI thread unless the screen has been destroyed by then.</summary>
        public void SafeRunOnUiThread(Action action)
        {
            RunOnUiThread(() =>
            {
                if (!_destroyed)
                {
                    action();
                }
            });
        }

        public void EnableInteraction()
        {
            SafeRunOnUiThread(EnableInteractionInternal);
        }

        protected virtual void EnableInteractionInternal()
        {
            InteractionEnabled = true;
        }

        protected virtual void DisableInteraction()
        {
            InteractionEnabled = false;
        }

        public void HideKeyboard(View view = null, HideSoftInputFlags flags = 0)
        {
            view = view ?? CurrentFocus;

            if (view == null)
            {
                return;
            }

            var inputManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputManager?.HideSoftInputFromWindow(view.WindowToken, flags);
            view.ClearFocus();
        }

        #endregion

        #region Navigation

        /// <summary>Opens the animal's lookup on the given tab.</summary>
        protected void StartLookup(int animalKey, Tab tab)
        {
            var intent = new Intent(this, typeof(ViewAnimalActivity));
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)tab);
            StartActivity(intent);
        }

        /// <summary>
        /// Goes back to the home screen, closing the screens above it. The tab to show in the section and how the
        /// flow ended go with it.
        /// </summary>
        public virtual void ClearToHome(int? selectedFragmentTab = null, HomeActivity.ResolutionType? resolutionType = null)
        {
            if (selectedFragmentTab.HasValue)
            {
                Session.SelectedFragmentTab = selectedFragmentTab;
            }

            var intent = new Intent(this, typeof(HomeActivity));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            if (resolutionType.HasValue)
            {
                intent.PutExtra(HomeActivity.ResolutionTypeExtra, (int)resolutionType.Value);
            }

            StartActivity(intent);
        }

        #endregion
    }
}
