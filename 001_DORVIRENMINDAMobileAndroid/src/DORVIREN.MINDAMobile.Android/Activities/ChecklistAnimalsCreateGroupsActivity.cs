/*
 * Runs a screen that can create two groups from a checklist's animals: one from the checked
 * animals and one from the unchecked animals. Each group has a checkbox and a name field.
 * Initialise copies names, counts and display flags from the view model into the views and wires
 * the checkbox handlers, which tell the view model which groups to create, show or hide that
 * group's section and re-evaluate the create button. A create click checks name lengths, writes
 * the trimmed names back, then asks for confirmation. Confirming calls CreateGroups, and the view
 * model's GroupsCreated event shows a toast and closes the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Create Groups", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class ChecklistAnimalsCreateGroupsActivity : WorkflowStepBaseActivity
    {
        public ChecklistAnimalsCreateGroupsViewModel ViewModel { get; set; }

		protected AlertDialog CurrentDialog = null;

		protected override string ScreenTitle
        {
            get
            {
                return ViewModel.Title;
            }
        }

        protected override bool ShowAnimalHeader => false;

        /// <summary>
        /// These properties look the view up again on every access rather than caching it.
        /// </summary>
        private EditText CheckedGroupText => FindViewById<EditText>(Resource.Id.txtCheckedGoupName);
        private EditText UncheckedGroupText => FindViewById<EditText>(Resource.Id.txtUncheckedGoupName);
        private Button CreateGroupsButton => FindViewById<Button>(Resource.Id.btn_create_groups);
        private CheckBox CheckedGroupCheckBox => FindViewById<CheckBox>(Resource.Id.chbox_checked_group);
        private CheckBox UncheckedGroupCheckBox => FindViewById<CheckBox>(Resource.Id.chbox_unchecked_group);

        /// <summary>
        /// Set to true by the invalid-name dialog's callback in CreateGroupsButton_Click.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; set; }
		public ChecklistAnimalsCreateGroupsActivity() : base(Resource.Layout.ChecklistAnimals_CreateGroups)
		{
		}

		protected override void Initialise()
		{
			// The screen's own create button drives it, so the workflow's Done and Next buttons
			// are hidden.
			Done.Visibility = ViewStates.Gone;
			Next.Visibility = ViewStates.Gone;

            CheckedGroupText.Text = ViewModel.CheckedGroupName;
            UncheckedGroupText.Text = ViewModel.UncheckedGroupName;
            FindViewById<TextView>(Resource.Id.lbl_num_animals_checked).Text = ViewModel.CheckedListCount();
            FindViewById<TextView>(Resource.Id.lbl_num_animals_unchecked).Text = ViewModel.UncheckedListCount();
            // A checkbox is enabled and pre-ticked only when the view model says that list should
            // be shown, so a list it hides can't be chosen here.
            CheckedGroupCheckBox.Enabled = ViewModel.ShouldDisplayCheckedList();
            CheckedGroupCheckBox.Checked = ViewModel.ShouldDisplayCheckedList();
            UncheckedGroupCheckBox.Enabled = ViewModel.ShouldDisplayUncheckedList();
            UncheckedGroupCheckBox.Checked = ViewModel.ShouldDisplayUncheckedList();

            // The handlers are attached after the initial Checked values are set, so setting those
            // values does not call ModifyGroupsToCreate.
            CheckedGroupCheckBox.CheckedChange += 
                (sender, e) =>
                {
                    ViewModel.ModifyGroupsToCreate(((CheckBox)sender).Checked, ChecklistAnimalsCreateGroupsViewModel.GroupsToCreate.CHECKED);
                    FindViewById<LinearLayout>(Resource.Id.checked_group).Visibility = ((CheckBox)sender).Checked ? ViewStates.Visible : ViewStates.Gone;
                    CreateGroupsButton.Enabled = ViewModel.ShouldEnableCreateButton();
                };

            UncheckedGroupCheckBox.CheckedChange += 
                (sender, e) =>
                {
                    ViewModel.ModifyGroupsToCreate(((CheckBox)sender).Checked, ChecklistAnimalsCreateGroupsViewModel.GroupsToCreate.UNCHECKED);
                    FindViewById<LinearLayout>(Resource.Id.unchecked_group).Visibility = ((CheckBox)sender).Checked ? ViewStates.Visible : ViewStates.Gone;
                    CreateGroupsButton.Enabled = ViewModel.ShouldEnableCreateButton();
                };

            // Section visibility is set directly here because the handlers above haven't run for
            // the initial checkbox values.
            FindViewById<LinearLayout>(Resource.Id.checked_group).Visibility = ViewModel.ShouldDisplayCheckedList() ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.unchecked_group).Visibility = ViewModel.ShouldDisplayUncheckedList() ? ViewStates.Visible : ViewStates.Gone;

            CreateGroupsButton.Enabled = ViewModel.ShouldEnableCreateButton();
            CreateGroupsButton.Click += CreateGroupsButton_Click;
            ViewModel.GroupsCreated += ShowGroupCreatedToastAndReturnToPreviousScreen;

        }

        private void ShowGroupCreatedToastAndReturnToPreviousScreen()
        {
            // The guard lets only one completion show the toast and finish, because interaction is
            // disabled before finishing.
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            Toast.MakeText(this, ViewModel.GroupCreatedToastText, ToastLength.Long).Show();
            this.Finish();
        }

        private void CreateGroupsButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            // Only ticked groups are checked. The length is measured before trimming, so
            // surrounding spaces count toward the minimum, even though the saved name is trimmed.
            if((CheckedGroupCheckBox.Checked && CheckedGroupText.Text.Length < ChecklistAnimalsCreateGroupsViewModel.MIMIMUM_GROUP_NAME_LENGTH) ||
                (UncheckedGroupCheckBox.Checked && UncheckedGroupText.Text.Length < ChecklistAnimalsCreateGroupsViewModel.MIMIMUM_GROUP_NAME_LENGTH))
            {
                // The dialog can't be cancelled or dismissed by an outside touch, so its button
                // callback is the only way back, and that callback re-enables interaction.
                CurrentDialog =  DialogContentHelper.Build(ViewModel.InvalidGroupNameDialog,
                                                           this,null,null,
                                                           () => { DialogShownIsNotAutoDismissable = true; EnableInteraction();}, null);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
                return;
            }
            // Names are written to the view model only after they pass the length check.
            ViewModel.UncheckedGroupName = UncheckedGroupText.Text.Trim();
            ViewModel.CheckedGroupName = CheckedGroupText.Text.Trim();
            ShowCreateGroupDialog();
        }

        private void ShowCreateGroupDialog()
	    {
	        SafeRunOnUiThread(
                () =>
	            {
					CurrentDialog = DialogContentHelper.Build(ViewModel.CreateGroupConfirmationDialog,
								   this,
									delegate (object s, global::Android.Content.DialogClickEventArgs e)
										   {
											   // Interaction is re-enabled before CreateGroups so
											   // that the InteractionEnabled guard in the
											   // GroupsCreated handler passes and the
											   // toast-and-finish step can run.
											   EnableInteraction();
											   ViewModel.CreateGroups();
										   },
										   null,
										   EnableInteraction,
										   null);
					CurrentDialog.SetCancelable(false);
                    CurrentDialog.SetCanceledOnTouchOutside(false);
					CurrentDialog.Show();
				});
	    }
    }
}
