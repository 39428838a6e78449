using Android.App;
using Android.Content.PM;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>The group a new herd audit checks; once chosen the audit's animals are scanned against it.</summary>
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
            StartActivity(typeof(HerdAuditAnimalsActivity));
        }
    }
}
