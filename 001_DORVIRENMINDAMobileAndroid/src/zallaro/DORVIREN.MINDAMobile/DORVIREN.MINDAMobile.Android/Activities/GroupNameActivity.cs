/*
 * Android workflow screen where the user enters a name for a new group. Each edit stores the
 * trimmed text in the view model, which decides whether Next is enabled. Next validates the name,
 * then either creates the group and opens the animals screen or shows a dialog for the failed
 * result. Back deletes the group, asking for confirmation first when it already holds animals.
 * Interaction is disabled while an action runs and re-enabled through dialog callbacks.
 */
#region

using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Android.Utilities;

#endregion

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Group name", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class GroupNameActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle => "Group name";
        protected EditText? GroupName => FindViewById<EditText>(Resource.Id.groupName);

        public GroupNameActivity() : base(Resource.Layout.CreateGroupLayout)
        {
        }

        public GroupNameViewModel ViewModel { get; set; }

        protected override void Initialise()
        {
            Done.Visibility = ViewStates.Gone;

            Next.Visibility = ViewStates.Visible;
            Next.Click += Next_Click;

            // The view model gets trimmed text, so "  Herd " is stored as "Herd" while the field
            // still shows the spaces.
            GroupName!.TextChanged += (s, e) =>
            {
                ViewModel.GroupName = this.GroupName.Text.Trim();
                Next.Enabled = ViewModel.CanNext;
            };

            // The length filter caps the raw field text, spaces included, at the view model's
            // MaxFieldLength.
            GroupName!.SetFilters(new IInputFilter[] { new EmojiInputFilter(), new InputFilterLengthFilter(ViewModel.MaxFieldLength) });
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Refresh runs before BackButtonText and CanNext are read, so the button label and
            // state are recomputed each time the screen returns.
            ViewModel.Refresh();
            Back.Text = ViewModel.BackButtonText;
            Next.Enabled = ViewModel.CanNext;
            ShowKeyboard(GroupName);
        }

        private void Next_Click(object sender, EventArgs args)
        {

            // Extra taps are dropped while a check or dialog is still pending.
            if (!InteractionEnabled) return;
            if (ViewModel.CanNext)
            {
                DisableInteraction();
                var result = ViewModel.CheckName();

                if (result == GroupNameViewModel.GroupNameResult.Valid)
                {
                    ViewModel.CreateGroup();
                    var intent = new Intent(this, typeof(GroupAnimalsActivity));
                    StartActivity(intent);
                }
                else
                {
                    // EnableInteraction runs as the dialog's last callback, letting the user edit
                    // the name and try Next again.
                    DialogContentHelper.Build(ViewModel.GetDialogForResult(result), this, null, null, EnableInteraction).Show();
                }
            }
        }

        protected override void BackButton_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            if (CurrentFocus != null)
            {
                HideKeyboard(CurrentFocus);
            }
            if (ViewModel.GroupHasAnimals)
            {
                // The group is deleted and back navigation runs only from the confirm callback,
                // after logging the confirmation.
                DialogContentHelper.Build(ViewModel.DiscardDialog, this, (s, e) =>
                {
                    ViewModel.LogUserConfirmedDeleteFromDialog();
                    ViewModel.DeleteGroup();
                    base.BackButton_Click(sender, args);
                }, null, () => EnableInteraction()).Show();
            }
            else
            {
                // Without animals there is nothing to lose, so the group is deleted without
                // asking.
                ViewModel.DeleteGroup();
                base.BackButton_Click(sender, args);
            }
        }
    }
}
