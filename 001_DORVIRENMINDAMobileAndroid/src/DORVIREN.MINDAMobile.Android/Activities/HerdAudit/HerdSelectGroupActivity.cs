using Android.App;
using Android.Content;
using Android.Content.PM;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android.Activities.HerdAudit
{
    /// <summary>
    /// The group a herd audit checks: picking one with animals makes it the audit's group and goes on to the audit's
    /// animals; a group with none says so.
    /// </summary>
    [Activity(Label = "Select group", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class HerdSelectGroupActivity : EventSelectGroupActivity
    {
        protected override void LoadViewModel()
        {
            ViewModel = IoC.Get<HerdAuditSelectGroupViewModel>();
        }

        protected override void Groups_ItemClicked(GroupModel selectedGroup)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            if (!ViewModel.GroupHasAnimals(selectedGroup))
            {
                CurrentDialog = DialogContentHelper.Build(ViewModel.GroupHasNoAnimalsDialog(selectedGroup), this, null, null, () => EnableInteraction());
                CurrentDialog.Show();
                return;
            }

            ViewModel.SelectGroup(selectedGroup);
            StartActivity(new Intent(this, typeof(HerdAuditAnimalsActivity)));
        }
    }
}
