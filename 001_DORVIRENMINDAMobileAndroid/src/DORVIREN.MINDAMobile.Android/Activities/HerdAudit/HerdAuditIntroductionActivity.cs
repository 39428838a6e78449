using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Activities.HerdAudit
{
    /// <summary>
    /// Shown before a new herd audit until the user asks not to see it again: what a herd audit is and that its group
    /// is fixed once an animal is recorded. Next goes on to the audit's name.
    /// </summary>
    [Activity(Label = "Introduction", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditIntroductionActivity : WorkflowStepBaseActivity
    {
        public HerdAuditIntroductionViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.ScreenTitle;

        protected override bool ShowAnimalHeader => false;

        private CheckBox DoNotShowCheckBox => FindViewById<CheckBox>(Resource.Id.herdAuditDoNotShowCheckBox);

        public HerdAuditIntroductionActivity() : base(Resource.Layout.HerdAuditIntroductionScreen)
        {
        }

        protected override void Initialise()
        {
            ForceHideDiscard = true;
            base.Initialise();

            FindViewById<TextView>(Resource.Id.herdAuditIntroductionMessage).Text = ViewModel.IntroductionMessage;
            FindViewById<TextView>(Resource.Id.herdAuditDoNotShowMessage).Text = ViewModel.DoNotShowMessage;
            Next.Click += NextButton_Click;
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            ViewModel.SaveShowIntroductionScreenToSession(!DoNotShowCheckBox.Checked);
            StartActivity(new Intent(this, typeof(HerdAuditNameActivity)));
        }
    }
}
