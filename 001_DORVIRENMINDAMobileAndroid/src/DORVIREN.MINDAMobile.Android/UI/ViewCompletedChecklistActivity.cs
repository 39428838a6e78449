/*
 * Shows a completed checklist read-only, where rows only offer animal lookup and matching scans
 * only scroll to the animal. While the activity is resumed it listens for the download service
 * reporting that the checklist was reopened after an edit. In that case it shows a blocking dialog
 * and reloads the animals when the dialog closes. Done either reopens a completed checklist or
 * clears it from the session, then returns home.
 */
using System.Threading;
using Android.App;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Completed", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = global::Android.Views.SoftInput.AdjustNothing)]
    public class ViewCompletedChecklistActivity : GenericViewChecklistAnimalsActivity
    {
        protected override string Area
        {
            get { return "ViewCompletedChecklistActivity"; }
        }

        public override string LookupTrackingLabel
        {
            get { return "View completed checklist"; }
        }

        public ViewCompletedChecklistActivity()
            : base(Resource.Layout.view_completed_checklist)
        {
            ViewModel = IoC.Get<ViewCompletedChecklistViewModel>();
        }

        protected override void SetupAnimalsAdapter()
        {
            // The read-only adapter reads ViewModel.SwitchedAnimals afresh on each rebind, and its
            // only handled command is lookup.
            ChecklistAnimals.Adapter = _animalsAdapter = new ChecklistReadonlyAnimalsListAdapter(this, () => ViewModel.SwitchedAnimals);

            _animalsAdapter.CommandInvoked += (sender, e) =>
            {
                var item = e.Item;

                if (item == null) return;

                if (e.Command == (_animalsAdapter as ChecklistReadonlyAnimalsListAdapter).LookupCommand)
                {
                    LookupAnimal(((ChecklistMembership)e.Item).AnimalKey);
                    return;
                }
            };
        }

        /// <summary>
        /// This screen adds no buttons beyond the base navigation.
        /// </summary>
        protected override void SetupExtraNavigationButtons() { }

        protected override int GetTopViewAdapterPosition()
        {
            return (_animalsAdapter as ChecklistReadonlyAnimalsListAdapter).GetPositionForView(ChecklistAnimals.GetChildAt(0));
        }

        protected override void OnPause()
        {
            // Unsubscribed on pause to balance the subscription in OnResume. This keeps the static
            // download service from calling into this activity while it is not in the foreground.
            MindaApplication.DownloadService.EditedChecklistReopenedFromDownload -= EditedChecklistReopenedFromDownload;
            base.OnPause();
        }

        protected override void OnResume()
        {
            MindaApplication.DownloadService.EditedChecklistReopenedFromDownload += EditedChecklistReopenedFromDownload;
            base.OnResume();
        }

        private void EditedChecklistReopenedFromDownload()
        {
            // The event is marshalled onto the UI thread. Any open dialog is replaced by a
            // reopened-checklist notice that can't be cancelled or dismissed by touching outside.
            SafeRunOnUiThread(() =>
            {
                CloseDialog();

                DisableInteraction();

                DialogShownIsNotAutoDismissable = true;

                CurrentDialog = SyncResponseViewModel.ChecklistReopenedDialog.Build(this, null, null, () =>
                {
                    DialogShownIsNotAutoDismissable = false;

                    EnableInteraction();

                    // When the notice closes, interaction is restored and the animals are reloaded
                    // to reflect the reopened checklist.
                    LoadAnimals();
                });

                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);

                CurrentDialog.Show();
            });
        }

        protected override void LoadAnimals()
        {
            // Loads on a thread-pool thread and posts the button refresh back to the UI thread. No
            // clearHistory argument is passed here.
            ThreadPool.QueueUserWorkItem(state =>
            {
                ViewModel.LoadAnimals();

                SafeRunOnUiThread(() =>
                {
                    UpdateActionButtons();
                });
            });
        }

        protected override void Done_Click(object sender, System.EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // A completed checklist is marked not completed, which reopens it. Otherwise the
            // checklist is only cleared from the session. Both paths then clear back to home.
            if (ViewModel.ChecklistCompleted)
            {
                ViewModel.MarkCompleted(completed: false);
            }
            else
            {
                ViewModel.ClearChecklistFromSession();
            }

            ClearToHome(null, null);
        }

        protected override void RespondToScanResult(ScanResult result, string eid)
        {
            // Any checked, unchecked or duplicate result just scrolls to the scanned animal.
            // Nothing is toggled on this read-only screen.
            if (result == ScanResult.Unchecked || result == ScanResult.Checked ||
                result == ScanResult.DuplicateUnchecked || result == ScanResult.DuplicateChecked)
            {
                CloseDialog();

                EnableInteraction();

                var animal = ViewModel.SearchScannedEid(eid);

                ListScrollItem = animal;

                ScrollToSelectedRow();
                return;
            }

            // Other scan results are handled by the base class.
            base.RespondToScanResult(result, eid);
        }
    }
}
