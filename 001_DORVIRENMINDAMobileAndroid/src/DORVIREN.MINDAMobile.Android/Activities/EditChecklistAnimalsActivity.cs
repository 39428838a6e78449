/*
 * Shows the edit version of the generic checklist animals screen for an existing checklist, adding
 * an edit-name button, an add-from-group button and check marks. Both edit-name and Back first ask
 * CanDiscardChanges. When there are unsaved changes, edit-name asks to save before opening
 * ChecklistNameActivity with "editingName", and Back asks to discard before finishing. With no
 * changes, each acts at once. DialogShownIsNotAutoDismissable is held true while either dialog is
 * open and cleared by that dialog's callback.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using AndroidX.AppCompat.App;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// AdjustNothing keeps the layout from resizing when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "Edit", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class EditChecklistAnimalsActivity : GenericChecklistAnimalsActivity<EditChecklistAnimalsViewModel>
    {
        protected override string TAG
        {
            get
            {
                return String.Format("{0} {1}", MobileAppConstants.TAG, "EditChecklistAnimalsActivity");
            }
        }

        protected override Tab ApsTab { get { return Tab.Summary; } }

        public override bool ShowAddFromGroupButton => true;
        public override string LookupTrackingLabel => "Checklist animal";

        protected override bool ShouldShowCheckMarks => true;

        protected View EditName { get { return FindViewById(Resource.Id.btn_edit_name); } }

        protected override string ScreenTitle
        {
            get
            {
                return "Edit";
            }
        }

        protected override bool ShouldAutoFocusOnLoad => false;

        protected override void Initialise()
        {
            base.Initialise();
            EditName.Visibility = ViewStates.Visible;
            EditName.Click += EditName_Click;
        }

        /// <summary>
        /// Both branches set ShouldClearHistoryOnResume to true before opening the name screen.
        /// Only the branch with changes saves the checklist state first, and only once the user
        /// confirms.
        /// </summary>
        private void EditName_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();
            if (ViewModel.CanDiscardChanges())
            {
                DialogShownIsNotAutoDismissable = true;
                CurrentDialog = DialogContentHelper.Build(ViewModel.SaveBeforeEditNameDialog, this, delegate (object s, global::Android.Content.DialogClickEventArgs evt)
                {
                    ViewModel.SaveChecklistState();
                    ShouldClearHistoryOnResume = true;
                    Intent intent = new Intent(this, typeof(ChecklistNameActivity));
                    intent.PutExtra("editingName", true);
                    this.StartActivity(intent);
                }, null, () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; }, null);
                CurrentDialog.Show();
            }
            else
            {
                // With nothing unsaved, the event is recorded and the name screen opens without a
                // dialog.
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist name edit clicked: no changes since last save", null);
                ShouldClearHistoryOnResume = true;
                Intent intent = new Intent(this, typeof(ChecklistNameActivity));
                intent.PutExtra("editingName", true);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Resets userEdited and sets ShouldClearHistoryOnResume to false before opening group
        /// selection, the opposite of the edit-name path. Interaction stays disabled here.
        /// </summary>
        protected override void AddFromGroupButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();
            userEdited = false;
            ShouldClearHistoryOnResume = false;
            StartActivity(typeof(EventSelectGroupActivity));
        }

        protected override void GoToNextScreen()
        {
            Finish();
        }

        /// <summary>
        /// The Back label reads "Discard" whenever there are unsaved changes and "Back" otherwise.
        /// </summary>
        protected override void ResetUIToViewModel()
        {
            base.ResetUIToViewModel();
			((TextView)Back).Text = ViewModel.CanDiscardChanges() ? "Discard" : "Back";
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			if (!InteractionEnabled)
			{
				return;
			}
			// Without changes, interaction is not disabled here, because DiscardChanges(true) and
			// finishing happen at once. With changes, DiscardChanges(false) runs only after
			// confirmation.
			if (ViewModel.CanDiscardChanges())
			{
				DisableInteraction();
				DialogShownIsNotAutoDismissable = true;
				CurrentDialog = DialogContentHelper.Build(ViewModel.DiscardDialog, this, delegate (object s, global::Android.Content.DialogClickEventArgs evt)
				{
					ViewModel.DiscardChanges(false);
					GoToNextScreen();
				}, null, () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; }, null);
				CurrentDialog.Show();
			}
			else
			{
				ViewModel.DiscardChanges(true);
				GoToNextScreen();
			}
		}
	}
}
