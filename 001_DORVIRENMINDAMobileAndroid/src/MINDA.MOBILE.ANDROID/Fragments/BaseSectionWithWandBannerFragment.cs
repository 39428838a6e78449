/*
 * Shows a banner on section fragments that reflects the Bluetooth wand's connection state, and
 * blinks it while a connection is in progress. OnCreateView builds a timer that toggles the banner
 * background on the UI thread. OnResume subscribes to the Bluetooth service's status event and
 * paints the current state, and OnPause unsubscribes and stops the blinking. UpdateBluetoothBanner
 * is where the banner is shown or hidden and given its text, icon and background. The view
 * properties look up children in _fragmentView on each access, so it must be set before the banner
 * is touched.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Services;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using Timer = System.Timers.Timer;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    /// <summary>
    /// Base fragment class for fragments that have a banner that displays the status of a connected wand
    /// </summary>
    public abstract class BaseSectionWithWandBannerFragment : BaseSectionFragment
    {
        #region Fields

        protected View _fragmentView;
        protected HomeActivity _activity;

        protected Timer _wandBannerBlinkTimer;
        /// <summary>
        /// Blink interval in milliseconds. Each tick flips the background once, so one full
        /// grey-and-highlight cycle takes 1000 ms.
        /// </summary>
        private readonly int WandBannerConnectingBlinkSpeed = 500;
        /// <summary>
        /// True means the next tick paints mid grey; false means it paints the blink background.
        /// </summary>
        protected bool _bannerBlinkState = true;

        #region Views

        private LinearLayout _wandBanner { get { return _fragmentView.FindViewById<LinearLayout>(Resource.Id.wand_banner); } }
        private ImageView _wandBannerIcon { get { return _fragmentView.FindViewById<ImageView>(Resource.Id.wand_banner_icon); } }
        private TextView _wandBannerText { get { return _fragmentView.FindViewById<TextView >(Resource.Id.wand_banner_text); } }

        #endregion

        protected AndroidBluetoothService _bluetoothService { get { return MindaApplication.BluetoothService; } }

        #endregion

        #region Properties

        /// <summary>
        /// Subclasses can return false to keep the banner hidden whatever the service's
        /// ShouldShowBanner says.
        /// </summary>
        protected virtual bool ShowWandStatusBanner => true;

        #endregion

        #region Initialisation

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _activity = Activity;

            _wandBannerBlinkTimer = new Timer(WandBannerConnectingBlinkSpeed);
            _wandBannerBlinkTimer.Elapsed += (s, e) =>
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the view change
                // is posted to the UI thread.
                _activity.SafeRunOnUiThread(() =>
                {
                    _wandBanner.SetBackgroundResource(_bannerBlinkState ? Resource.Color.mid_grey : Resource.Color.banner_blink_background);
                    _bannerBlinkState = !_bannerBlinkState;
                });
            };

            return _fragmentView;
        }

        #region Fragment Life Cycle Management

        void WandConnectionStatusChanged(object sender, WandConnectionStatusChangedEventArgs e)
        {
            // The service may raise this event off the UI thread, so the update is marshalled
            // there as well.
            _activity.SafeRunOnUiThread(() =>
            {
                UpdateBluetoothBanner(e.WandName, e.NewStatus);
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribed only while resumed. It is paired with the removal in OnPause, so repeated
            // resume and pause cycles do not stack handlers.
            _bluetoothService.WandConnectionStatusChangedEvent += WandConnectionStatusChanged;
            // Paints the current state at once, because status changes raised while paused were
            // not received.
            UpdateBluetoothBanner(_bluetoothService.SelectedDeviceName, _bluetoothService.WandConnectionStatus);
        }

        public override void OnPause()
        {
            _bluetoothService.WandConnectionStatusChangedEvent -= WandConnectionStatusChanged;
            _wandBannerBlinkTimer.Stop();
            base.OnPause();
        }

        #endregion

        protected void UpdateBluetoothBanner(string deviceName, WandConnectionStatus status)
        {

            // Stopped first so that only the Connecting case leaves it running; any other status,
            // or a hidden banner, ends the blinking.
            _wandBannerBlinkTimer.Stop();
            if (_bluetoothService.ShouldShowBanner && ShowWandStatusBanner)
            {
                _wandBanner.Visibility = ViewStates.Visible;
            }
            else
            {
                _wandBanner.Visibility = ViewStates.Gone;
                return;
            }

            switch (status)
            {
                // Statuses not listed leave the text, icon and background as they were.
                default:
                    break;
                case WandConnectionStatus.Disconnected:
                case WandConnectionStatus.ConnectionFailed:
                    // Both Disconnected and ConnectionFailed show the Disconnected description,
                    // without the device name.
                    _wandBannerText.Text = WandConnectionStatus.Disconnected.Description();
                    _wandBannerIcon.SetImageResource(Resource.Drawable.wand_icon);
                    _wandBanner.SetBackgroundResource(Resource.Color.mid_grey);
                    break;
                case WandConnectionStatus.Connecting:
                    // For example, device "Wand1" with a description of "Connecting" gives "Wand1
                    // connecting".
                    _wandBannerText.Text = deviceName + " " + status.Description().ToLowerInvariant();
                    _wandBannerIcon.SetImageResource(Resource.Drawable.wand_bt_icon);
                    _wandBannerBlinkTimer.Start();
                    break;
                case WandConnectionStatus.Connected:
                    _wandBannerText.Text = deviceName + " " + status.Description().ToLowerInvariant();
                    _wandBannerIcon.SetImageResource(Resource.Drawable.wand_bt_connected_icon);
                    // Set explicitly because the blink timer may have left either colour on the
                    // banner.
                    _wandBanner.SetBackgroundResource(Resource.Color.banner_blink_background);
                    break;
            }
        }

        #endregion
    }
}
