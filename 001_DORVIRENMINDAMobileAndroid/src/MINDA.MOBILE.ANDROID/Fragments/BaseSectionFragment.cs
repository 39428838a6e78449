/*
 * Base class for the home screen's section fragments, giving them a shared transition guard, typed
 * access to HomeActivity and the application, and lifecycle wiring. On resume it records a screen
 * view and subscribes to Bluetooth EID scans and upload events; on pause it unsubscribes again.
 * Any upload start, success, failure or completion calls the subclass's Bind on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    public abstract class BaseSectionFragment : Fragment
    {
        public bool KeepStateOnNextResume;

        /// <summary>
        /// Reads and writes the host activity's flag, so all fragments in one activity share one
        /// guard; the setter ignores writes while the fragment is detached.
        /// </summary>
        protected bool Transitioning
        {
            get { return Activity.Transitioning; }
            set { if (Activity != null) Activity.Transitioning = value; }
        }

        protected BaseSectionFragment()
        {
            // Every instance is passed to IoC.BuildUp at construction, before any lifecycle method
            // runs.
            IoC.BuildUp(this);
        }

        protected MindaMobileApplication MindaApplication
        {
            get
            {
                return (MindaMobileApplication)Activity.Application;
            }
        }

        /// <summary>
        /// Hides Fragment.Activity with a cast, so the fragment must be hosted by a HomeActivity,
        /// or the cast throws InvalidCastException; while detached it returns null.
        /// </summary>
        public new HomeActivity Activity
        {
            get { return (HomeActivity)base.Activity; }
        }

        public virtual bool SuppressFromAnalytics { get { return false; } }

        /// <summary>
        /// Checks the activity-level loadingView rather than anything inside the fragment, and
        /// reports false when there is no host.
        /// </summary>
        public bool LoadingLayoutShown
        {
            get
            {
                var stepsActivity = Activity;

                if (stepsActivity == null) return false;

                return stepsActivity.FindViewById(Resource.Id.loadingView).Visibility == ViewStates.Visible;
            }
        }

        public abstract void Bind();

        public virtual bool OnBackPressed() { return false; }

        public abstract MindaSection SectionType { get; }

        /// <summary>
        /// Manually resets the focus if another activity/fragment which it was skipped past is created (that calls the base method)
        /// </summary>
        public virtual void ResetFocus() { }

        #region Fragment Life Cycle Management

        public override void OnResume()
        {
            base.OnResume();

            if (!SuppressFromAnalytics)
                RecordScreenView();

            // Handlers added here are removed in OnPause with the same delegates, so a fragment
            // gets scan and upload notifications only while resumed and does not pile up handlers
            // across resume cycles.
            MindaApplication.BluetoothService.EidScannedEvent += EidScanned;
            MindaApplication.UploadService.UploadSuccess += UploadService_StatusChanged;
			MindaApplication.UploadService.UploadStart += UploadService_StatusChanged;
			MindaApplication.UploadService.UploadFail += UploadService_StatusChanged;
	    	MindaApplication.UploadService.UploadsCompleted += UploadService_UploadsCompleted;
        }

		/// <summary>
		/// Posts Bind to the UI thread, whichever thread raised the upload event.
		/// </summary>
		protected virtual void UploadService_StatusChanged()
		{
            Activity.SafeRunOnUiThread(() =>
            {
                Bind();
            });
		}

		/// <summary>
		/// Adapts the count-carrying UploadsCompleted signature to the same rebind; the count is
		/// ignored.
		/// </summary>
		void UploadService_UploadsCompleted(int count)
		{
            UploadService_StatusChanged();
		}

        public override void OnPause()
        {
            MindaApplication.BluetoothService.EidScannedEvent -= EidScanned;
            MindaApplication.UploadService.UploadSuccess -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadStart -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadFail -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadsCompleted -= UploadService_UploadsCompleted;

            base.OnPause();

        }

        /// <summary>
        /// Empty by default; subclasses override it to react to scans, which can reach it only
        /// between OnResume and OnPause.
        /// </summary>
        protected virtual void EidScanned(object sender, EidScannedEventArgs e)
        {

        }

        #endregion

        #region Misc

        public virtual void RecordScreenView()
        {
            // The reported name comes from SectionType.Description(), so each subclass is
            // identified by its section.
            TroubleshootingSupportService.Instance.RecordScreenView(null, SectionType.Description(), this);
        }

        public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
        {
            // Does nothing while detached or without a view; otherwise it hides the soft keyboard
            // for that view's window on the UI thread and clears the view's focus.
            if (Activity == null || view == null) return;
                
            Activity.SafeRunOnUiThread(() =>
            {
                var imm = Activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
                imm.HideSoftInputFromWindow(view.WindowToken, flags);
                view.ClearFocus();
            });
        }

        #endregion
    }
}
