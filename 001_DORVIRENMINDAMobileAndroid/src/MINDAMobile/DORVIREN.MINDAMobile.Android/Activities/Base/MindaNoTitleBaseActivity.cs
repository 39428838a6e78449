using Android.Widget;
using DORVIREN.MINDAMobile.Core;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Base of the screens that draw their own title bar: the workflow and event steps. Tells them whether they are
    /// editing an unsent event, a holding pen event or a recovered batch, and shows the warning a summary screen
    /// sends with an edit.
    /// </summary>
    public abstract class MindaNoTitleBaseActivity : MindaMobileBaseActivity
    {
        private bool _warningShown;

        public bool IsEditingUnsent => Intent.GetBooleanExtra("IsEditingUnsent", false);

        public bool IsEditingHoldingPenEvent => Session.CurrentEditHoldingPenEvent != null;

        public bool IsRecoveringBatch => Session.IsRecoveringBatch;

        /// <summary>What the user should know before changing this step; sent by the summary screen that started it.</summary>
        protected virtual string ExtraWarningMessage => Intent.GetStringExtra("ExtraWarningMessage");

        protected override void OnResume()
        {
            base.OnResume();

            var warning = ExtraWarningMessage;
            if (!_warningShown && !string.IsNullOrEmpty(warning))
            {
                _warningShown = true;
                Toast.MakeText(this, warning, ToastLength.Long).Show();
            }
        }
    }
}
