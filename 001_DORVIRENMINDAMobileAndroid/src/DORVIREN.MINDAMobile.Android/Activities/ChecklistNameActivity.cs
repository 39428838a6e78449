/*
 * Lets the user enter a checklist's name and description, either as a step in creating a checklist
 * or, when started with the "editingName" extra set, to edit an existing checklist. Typing flows
 * into the view model, and Next follows CanNext. _ignoreTextChangedTrigger stops that flow while
 * the code refills the fields from the view model itself. While the screen is resumed, it listens
 * to the download service for the edited checklist being updated, deleted or completed, and shows
 * a blocking dialog for each case. Next validates the name through CheckName, saves, then either
 * finishes (editing) or moves on to the animals step. Back can offer to discard a new checklist.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using System;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Checklist name", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ChecklistNameActivity : WorkflowStepBaseActivity
    {

        protected AlertDialog CurrentDialog = null;
        /// <summary>
        /// While true, the TextChanged handlers return at once, so code that fills the fields
        /// doesn't write the text back into the view model.
        /// </summary>
        private bool _ignoreTextChangedTrigger;

        protected override string ScreenTitle
        {
            get
            {
                return "Name";
            }
        }

        protected override bool ShowAnimalHeader => false;

        protected EditText ChecklistName { get { return FindViewById<EditText>(Resource.Id.txt_checklist_name); } }
        protected EditText ChecklistDescription { get { return FindViewById<EditText>(Resource.Id.edit_checklist_description); } }
        public ChecklistNameViewModel ViewModel { get; set; }
        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        public bool IsEditing { get; set; }

        public ChecklistNameActivity()
            : base(Resource.Layout.Checklist_Name)
        {
        }

        protected override void Initialise()
        {
            // Read once per Initialise. When editing, ForceHideDiscard is set.
            IsEditing = Intent.GetBooleanExtra("editingName", false);
            if (IsEditing)
            {
                ForceHideDiscard = true;
            }

            Done.Visibility = ViewStates.Gone;

            Next.Visibility = ViewStates.Visible;
            Next.Click += Next_Click;
            ((TextView) Next).Text = IsEditing ? "Save" : "Next";
            ChecklistName.TextChanged += delegate
                                             {
                                                 if (_ignoreTextChangedTrigger)
                                                 {
                                                     return;
                                                 }
                                                 // The view model receives the trimmed text, so
                                                 // leading and trailing spaces never reach it from
                                                 // typing.
                                                 ViewModel.ChecklistName = ChecklistName.Text.Trim();
                                                 Next.Enabled = ViewModel.CanNext;
                                             };
            
            ChecklistDescription.TextChanged += delegate
                                                    {
                                                        if (_ignoreTextChangedTrigger)
                                                        {
                                                            return;
                                                        }
                                                        ViewModel.ChecklistDescription = ChecklistDescription.Text.Trim();
                                                        Next.Enabled = ViewModel.CanNext;
                                                    };

            // Pressing Done on the description keyboard goes through Next_Click, so it passes the
            // same InteractionEnabled and CanNext checks as tapping Next.
            ChecklistDescription.EditorAction += delegate (object sender, TextView.EditorActionEventArgs e)
                                                 {
                                                     if (e.ActionId == ImeAction.Done)
                                                     {
                                                        Next_Click(sender, EventArgs.Empty);
                                                     }
                                                 };
            // The length filters stop input at the view model's maximum lengths, so longer text
            // can't be typed or pasted.
            ChecklistName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ViewModel.MaxNameLength) });
            ChecklistDescription.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ViewModel.MaxDescriptionLength) });
        }

        protected override void OnResume()
        {
            // The checklist is reloaded on every resume. The fields are refilled with the flag
            // set, so the handlers don't echo the loaded values back.
            ViewModel.LoadChecklist();
            _ignoreTextChangedTrigger = true;
            UpdateNameAndDescription();
            _ignoreTextChangedTrigger = false;

            if (IsEditing)
            {
                ((TextView) Back).Text = "Back";
                ((TextView) Next).Text = "Done";
            }
            else
            {
                ((TextView) Back).Text = ViewModel.BackButtonText;
            }
            Next.Enabled = ViewModel.CanNext;
            // Puts the cursor after the existing name before focusing the field and showing the
            // keyboard after a 200 delay.
            ChecklistName.SetSelection(ChecklistName.Text.Length);
            ChecklistName.RequestFocus();
            ShowKeyboard(ChecklistName, 200);

            // These subscriptions are removed again in OnPause, so only the resumed screen reacts
            // to download events.
            MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;
            base.OnResume();
        }

        private void UpdateNameAndDescription()
        {
            ChecklistName.Text = ViewModel.ChecklistName;
            ChecklistDescription.Text = ViewModel.ChecklistDescription;
        }

        protected override void OnPause()
        {
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;
            base.OnPause();
        }

        /// <summary>
        /// Closes any open dialog so only one is shown at a time. The reload runs on the thread
        /// pool, and the fields are then refilled on the UI thread. Unlike OnResume, this refill
        /// doesn't set _ignoreTextChangedTrigger, so the TextChanged handlers run and write the
        /// loaded text back into the view model.
        /// </summary>
        private void UpdateChecklistFromDownload()
        {
            SafeRunOnUiThread(() =>
             {
                CloseDialog();
                CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistUpdatedDialog,
                                                          this,
                                                          null,
                                                          null, null, null);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });

            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                ViewModel.LoadChecklist();
                SafeRunOnUiThread(() => UpdateNameAndDescription());
            });
        }

        /// <summary>
        /// The positive button deletes the checklist with the session's current checklist id and
        /// returns home. The negative button calls UndeleteChecklist and stays on this screen.
        /// </summary>
        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
             {
                 CloseDialog();
                 HideKeyboard();
                 CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistDeletedDialog,
                                                           this,
                                                           delegate(object s, global::Android.Content.DialogClickEventArgs e)
                                                           {
                                                               SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id); 
                                                               GoHome();
                                                               },
                                                           delegate (object s, global::Android.Content.DialogClickEventArgs e) { SyncResponseViewModel.UndeleteChecklist(); }, null, null);
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        /// <summary>
        /// The positive button marks the checklist completed with true and returns home. The
        /// negative button marks it with false and, if the view model has changes, refills the
        /// fields with the TextChanged handlers suppressed.
        /// </summary>
        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
             {
                 CloseDialog();
                 HideKeyboard();
                 CurrentDialog = DialogContentHelper.Build(SyncResponseViewModel.ChecklistCompletedDialog,
                                                           this,
                                                           delegate(object s, global::Android.Content.DialogClickEventArgs e)
                                                           {
                                                               SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                                                               GoHome(); },
                                                           ((s, e) => {
                                                               SyncResponseViewModel.MarkCompletedChecklistFromSync(false);
                                                               if (ViewModel.HasChanges)
                                                               {
                                                                   _ignoreTextChangedTrigger = true;
                                                                   UpdateNameAndDescription();
                                                                   _ignoreTextChangedTrigger = false;
                                                               }
                                                           }), null, null);            
                CurrentDialog.SetCancelable(false);
                CurrentDialog.SetCanceledOnTouchOutside(false);
                CurrentDialog.Show();
            });
        }

        /// <summary>
        /// Clears the checklist from the session before ClearToHome.
        /// </summary>
        protected void GoHome()
        {
            SyncResponseViewModel.ClearChecklistFromSession();
            ClearToHome();
        }

        /// <summary>
        /// After the base class re-enables interaction, Next is set from CanNext rather than left
        /// enabled, so an empty or invalid name stays blocked.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            Next.Enabled = ViewModel.CanNext;
        }

        /// <summary>
        /// If CanNext is false, nothing happens and interaction stays enabled. For a valid name,
        /// editing records analytics, saves and finishes; creating saves and opens the animals
        /// screen with interaction still disabled. Any other result shows that result's dialog,
        /// whose callback re-enables interaction.
        /// </summary>
        private void Next_Click(object sender, EventArgs args)
        {
            if (!InteractionEnabled) { return; }
            if (ViewModel.CanNext)
            {
                DisableInteraction();
                ChecklistNameViewModel.ChecklistNameResult result = ViewModel.CheckName();
                if (result == ChecklistNameViewModel.ChecklistNameResult.Valid)
                {
                    if (IsEditing)
                    {
                        ViewModel.EditAnalytics();
						ViewModel.CreateOrUpdateChecklist();
						Finish();
                        return;
                    }
                    ViewModel.CreateOrUpdateChecklist();
                    this.StartActivity(new Intent(this, typeof(CreateChecklistAnimalsActivity)));
				}
                else
                {
                    CurrentDialog = DialogContentHelper.Build(ViewModel.GetDialogForResult(result), this, null, null, () => { EnableInteraction(); }, null);
                    CurrentDialog.Show();
                }
			}
        }
		
        /// <summary>
        /// Hides the keyboard first. Only a new checklist with ShowDiscardDialog set asks for
        /// confirmation; confirming deletes the checklist and then runs the base back handling. All
        /// other cases simply finish.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs args)
		{
			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			if (CurrentFocus != null)
			{
				HideKeyboard(CurrentFocus);
			}
			if (!IsEditing && ViewModel.ShowDiscardDialog)
			{
				CurrentDialog = DialogContentHelper.Build(ViewModel.DiscardDialog, this, delegate(object s, global::Android.Content.DialogClickEventArgs e)
				                                                                          {
					                                                                          ViewModel.DeleteChecklist();
																							  base.BackButton_Click(sender, args);
																						  }, null, () => { EnableInteraction(); }, null);
				CurrentDialog.Show();
			}
			else
			{
				Finish();
			}
		}
		/// <summary>
		/// Dismisses and forgets the current dialog; does nothing when none is open.
		/// </summary>
		protected void CloseDialog()
        {
            if(CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                CurrentDialog = null;
            }
        }
    }
}
