using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// What a herd audit is, before the user names one; "do not show again" is kept in the session (the audit's
    /// summary saves it for the device once an audit is finished).
    /// </summary>
    [Activity(Label = "Introduction", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditIntroductionActivity : WorkflowStepBaseActivity
    {
        public HerdAuditIntroductionViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.ScreenTitle;
        protected override bool ShowAnimalHeader => false;

        private CheckBox DoNotShowCheckbox => FindViewById<CheckBox>(Resource.Id.chkHerdAuditIntroduction);

        public HerdAuditIntroductionActivity() : base(Resource.Layout.HerdAuditIntroductionScreen)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;
            base.Initialise();

            Done.Visibility = ViewStates.Gone;
            Next.Click += NextButton_Click;

            FindViewById<TextView>(Resource.Id.lblHerdAuditIntroduction).Text = ViewModel.IntroductionMessage;
            FindViewById<TextView>(Resource.Id.donotshowmessage).Text = ViewModel.DoNotShowMessage;

            FindViewById(Resource.Id.layoutHerdAuditIntroduction).Click += (sender, e) => DoNotShowCheckbox.Toggle();
            DoNotShowCheckbox.CheckedChange += (sender, e) => ViewModel.SaveShowIntroductionScreenToSession(!e.IsChecked);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            StartActivity(new Intent(this, typeof(HerdAuditNameActivity)));
        }
    }
}
