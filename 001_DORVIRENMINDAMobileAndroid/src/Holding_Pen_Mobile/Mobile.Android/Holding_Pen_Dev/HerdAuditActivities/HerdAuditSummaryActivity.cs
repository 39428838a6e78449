/*
 * Shows the summary screen of a herd audit. It lists animal counts per audit state and has buttons
 * to finish, delete, discard, rename, continue and email the audit. Each click handler first
 * checks InteractionEnabled and then calls DisableInteraction, so a second tap does nothing until
 * EnableInteraction runs again. Tapping a row that has animals stores its state on the view model
 * and opens the breakdown screen for that state. Emailing checks storage permissions on API levels
 * M through SV2 and may request them. It then builds a draft from the view model and remembers the
 * attachment values, so they can be removed if the email chooser comes back cancelled.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Summary",
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditSummaryActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Log tag made from the app-wide tag and the class name. Only the storage-settings error
        /// uses it; the email errors log under nameof(HerdAuditSummaryActivity).
        /// </summary>
        private readonly string TAG = $"{MobileAppConstants.TAG} {"HerdAuditSummaryActivity"}";
        /// <summary>
        /// Request code for the email chooser started in StartEmailActivity. OnActivityResult
        /// matches it before removing attachments.
        /// </summary>
        const int DeleteExternalLocationResult = 3;
        /// <summary>
        /// Request code for the storage permission request, matched in OnRequestPermissionsResult.
        /// </summary>
        private const int REQUEST_CODE = 1;
        private HerdAuditSummaryListAdapter _herdAuditSummaryListAdapter;
        protected AlertDialog CurrentDialog;
        /// <summary>
        /// Set to true by CheckAppStoragePermissions when no request is needed. Set to false only
        /// when a permission result comes back denied.
        /// </summary>
        private bool _readyToEmail;

        protected override bool ShowAnimalHeader => false;
        public Button DeleteButton { get; private set; }
        public Button AddAnotherButton { get; private set; }
        public Button EmailButton { get; private set; }

        public HerdAuditSummaryViewModel ViewModel { get; set; }

        public GenericModalWithImageViewModel ModalViewModel { get; set; }

        /// <summary>
        /// Resolved from IoC on every access and cast with "as", so it is null if the registered
        /// EmailHelper is not an AndroidEmailHelper.
        /// </summary>
        private AndroidEmailHelper _emailHelper => IoC.Get<EmailHelper>() as AndroidEmailHelper;

        /// <summary>
        /// Builds a new dialog on every read. Confirming deletes the audit and clears back to home.
        /// EnableInteraction is passed as the last callback, as in the discard dialog of
        /// BackButton_Click.
        /// </summary>
        public new AlertDialog DeleteConfirmation =>
            DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog,
                this,
                (a, b) =>
                {
                    ViewModel.DeleteAudit();

                    ClearToHome();
                }, null, EnableInteraction);
        
        public HerdAuditSummaryActivity() : base(Resource.Layout.HerdAuditSummaryActivity)
        {
        }

        /// <summary>
        /// Both views are looked up again on every access rather than cached.
        /// </summary>
        protected global::Android.Widget.ListView HerdAuditSummaryList => base.FindViewById<global::Android.Widget.ListView>(Resource.Id.list);
        protected View EditName => FindViewById(Resource.Id.editName);

        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// Done and Delete are subscribed here, while the other buttons are subscribed in OnResume.
        /// OnResume, OnPause and the two interaction overrides use these button properties, so they
        /// depend on the assignments made here.
        /// </summary>
        protected override void Initialise()
        {
            IsSavedActivity = true;
            Next.Visibility = ViewStates.Gone;

            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;

            DeleteButton = base.FindViewById<Button>(Resource.Id.deleteButton);
            AddAnotherButton = base.FindViewById<Button>(Resource.Id.addAnotherButton);
            EmailButton = base.FindViewById<Button>(Resource.Id.emailButton);

            // Interaction is disabled before the confirmation opens, and the dialog's callback
            // turns it back on.
            DeleteButton.Click += (object sender, EventArgs args) =>
            {
                DisableInteraction();
                DeleteConfirmation.Show();
            };


            DeleteButton.Text = ViewModel.DeleteLabel;
            AddAnotherButton.Text = ViewModel.AddAnotherLabel;
        }
        
        protected override void OnResume()
        {
            base.OnResume();

            // Subscribed on resume and removed on pause, so returning from another screen never
            // attaches the same handler twice.
            AddAnotherButton.Click += GoBackToAnimalScreen;
            EmailButton.Click += EmailButton_Click;
            EditName.Click += EditName_Click;

            // Reloaded and rebound on every resume, so changes made on the breakdown or name
            // screens show when the user comes back.
            LoadBreakdownList();
            BindText();
        }

        protected override void OnPause()
        {
            base.OnPause();

            AddAnotherButton.Click -= GoBackToAnimalScreen;
            EmailButton.Click -= EmailButton_Click;
            EditName.Click -= EditName_Click;
        }

        private void LoadBreakdownList()
        {
            // Refreshes the view model's breakdown from the session before the adapter reads it.
            ViewModel.ReloadSummaryDataFromSession();

            // If the adapter has not yet been instantiated, do that, otherwise just refresh the data
            if (_herdAuditSummaryListAdapter == null)
            {
                // The adapter gets a delegate instead of a list, so SetData can read
                // ViewModel.HerdAuditBreakdown again after each reload.
                HerdAuditSummaryList.Adapter = _herdAuditSummaryListAdapter =
                    new HerdAuditSummaryListAdapter(this, () => ViewModel.HerdAuditBreakdown);

                // Attached only when the adapter is created, so a handler is never added twice
                // across resumes.
                _herdAuditSummaryListAdapter.CommandInvoked += (s, e) =>
                {
                    // If we're not refering to the breakdown adapter, return
                    if (e.Command != _herdAuditSummaryListAdapter.BreakdownCommand)
                        return;

                    if (!InteractionEnabled)
                        return;

                    DisableInteraction();
                    HerdAuditSummary_ItemClicked(e.Item);
                };
            }
            else
            {
                _herdAuditSummaryListAdapter.SetData();
            }
        }

        /// <summary>
        /// A row with zero animals opens nothing and turns interaction back on at once. For other
        /// rows, the state is stored on the view model before the matching screen starts. Matched
        /// and Mismatched share the found breakdown screen.
        /// </summary>
        private void HerdAuditSummary_ItemClicked(HerdAuditAggregateModel item)
        {
            if (item.AnimalCount > 0)
            {
                ViewModel.SetBreakdownItemState(item.State);
                switch (item.State)
                {
                    case HerdAuditAnimalState.Matched:
                    case HerdAuditAnimalState.Mismatched:
                        var detailIntent = new Intent(this, typeof(HerdAuditFoundBreakdownActivity));
                        StartActivity(detailIntent);
                        break;
                    case HerdAuditAnimalState.NotFound:
                        var defaultIntent = new Intent(this, typeof(HerdAuditNotFoundBreakdownActivity));
                        StartActivity(defaultIntent);
                        break;
                    case HerdAuditAnimalState.NotInGroup:
                        var mobIntent = new Intent(this, typeof(HerdAuditNotInGroupBreakdownActivity));
                        StartActivity(mobIntent);
                        break;
                    case HerdAuditAnimalState.NotInAudit:
                        var wrongMobIntent = new Intent(this, typeof(HerdAuditNotInAuditBreakdownActivity));
                        StartActivity(wrongMobIntent);
                        break;
                }
            }
            else
            {
                EnableInteraction();
            }
        }
        
        /// <summary>
        /// The Done button reads "Discard" when ShouldShowDiscard is true and "Back" otherwise, and
        /// is rebound on every resume.
        /// </summary>
        protected virtual void BindText()
        {
            FindViewById<TextView>(Resource.Id.healthTraitValue).Text = ViewModel.NameDisplay;
            var cancelLabel = FindViewById<Button>(Resource.Id.Done);
            cancelLabel.Text = ViewModel.ShouldShowDiscard ? "Discard" : "Back";
            FindViewById<TextView>(Resource.Id.GroupNameDisplayLabel).Text = ViewModel.GroupNameDisplayLabel;
        }

        /// <summary>
        /// Finishes the audit through the view model, then clears back to home.
        /// </summary>
        private void DoneButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();
            ViewModel.FinishAudit();
            ClearToHome();
        }

        /// <summary>
        /// When ShouldShowDiscard is true, the discard dialog opens. Confirming discards the
        /// changes and closes the screen; the last callback turns interaction back on. Otherwise
        /// the screen closes straight away.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            if (ViewModel.ShouldShowDiscard)
            {
                CurrentDialog = DialogContentHelper.Build(ViewModel.DiscardDialog,
                    this,
                    (s, evt) => 
                    { 
                        ViewModel.DiscardChanges();
                        Finish(); 
                    }, 
                    null, 
                    () => EnableInteraction());
                
                CurrentDialog.Show();
                return;
            }
            Finish();
        }

        /// <summary>
        /// Opens the name screen with the IsEdit extra set to true.
        /// </summary>
        private void EditName_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            ViewModel.LogEditNameClick();
            var intent = new Intent(this, typeof(HerdAuditNameActivity));
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }

        /// <summary>
        /// After a resume from the landing page, this starts the animals screen again in edit mode.
        /// Otherwise it closes this screen, returning to the screen that started it.
        /// </summary>
        protected virtual void GoBackToAnimalScreen(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            if (ViewModel.ResumedFromLandingPage)
            {
                ViewModel.LogResumeAuditClick();
                var intent = new Intent(this, typeof(HerdAuditAnimalsActivity));
                intent.PutExtra("IsEdit", true);

                StartActivity(intent);
            }
            else
            {
                ViewModel.LogContinueAuditClick();
                Finish();
            }
        }

        /// <summary>
        /// The permission check runs at once. If it had to request permissions, _readyToEmail keeps
        /// its old value and interaction turns back on here. The email then starts from
        /// OnRequestPermissionsResult once permission is granted.
        /// </summary>
        private void EmailButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            CheckAppStoragePermissions();

            if (_readyToEmail)
            {
                StartEmailActivity();
            }
            else
            {
                EnableInteraction();
            }
        }

        /// <summary>
        /// Sets the zip directory override only when it is empty. Any exception, including
        /// ActivityNotFoundException when no app can handle the email, is caught and logged.
        /// </summary>
        private void StartEmailActivity()
        {
            try
            {
                if (string.IsNullOrEmpty(_emailHelper.DatabaseZipDirectoryOverride))
                {
                    _emailHelper.SetOverrideZipDirectory(this);
                }

                var emailDraft = ViewModel.CreateHerdAuditEmail();

                // A fresh list is made for each attempt. For example, a draft with two attachments
                // leaves exactly those two values here.
                _fileNames = new List<string>();

                var emailIntent = _emailHelper.CreateEmailIntentWithMultipleAttachments(this, emailDraft);

                foreach (var item in emailDraft.FileAttachments)
                {
                    _fileNames.Add(item.Value);
                }

                // Started for a result, so closing the chooser returns to OnActivityResult with
                // this request code.
                StartActivityForResult(Intent.CreateChooser(emailIntent, "Send email..."), DeleteExternalLocationResult);
            }
            catch (ActivityNotFoundException e)
            {
                LogHelper.Error(nameof(HerdAuditSummaryActivity), new Exception("Error sending herd audit email: No email handlers found", e));
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(HerdAuditSummaryActivity), new Exception("Unknown error sending herd audit email", ex));
            }
        }

        
        /// <summary>
        /// Attachment values from the last email draft. The list is null until the first attempt,
        /// so OnActivityResult reads it with ?.
        /// </summary>
        private List<string> _fileNames { get; set; }

        /// <summary>
        /// Attachments are removed only for the email request code, a Canceled result and a
        /// non-empty list. For any request code the list is then replaced and interaction turns
        /// back on.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // if result code == 0 (REsultCancelled), and the list contains any data to delete, do a cleanup.
            if (requestCode == DeleteExternalLocationResult && resultCode == Result.Canceled && _fileNames?.Any() == true)
            {
                _emailHelper.RemoveMultipleExternalAttachments(_fileNames);
            }
            _fileNames = new List<string>(); //  Set new list once it has been processed
            EnableInteraction();
        }

        /// <summary>
        /// Turns on the base controls and then the three summary buttons.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            AddAnotherButton.Enabled = true;
            EmailButton.Enabled = true;
            DeleteButton.Enabled = true;
        }

        /// <summary>
        /// Turns off the base controls and then the three summary buttons.
        /// </summary>
        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            AddAnotherButton.Enabled = false;
            EmailButton.Enabled = false;
            DeleteButton.Enabled = false;
        }

        /// <summary>
        /// Checks if the app storage permission is granted and sets the _readyToEmail flag to true.
        /// </summary>
        private void CheckAppStoragePermissions()
        {
            // Below M or above SV2, no runtime request is made and the email can go ahead. For
            // example, API 33 sets the flag at once, while API 28 goes on to the permission check.
            if ((int)Build.VERSION.SdkInt is not (>= (int)BuildVersionCodes.M and <= (int)BuildVersionCodes.SV2))
            {
                _readyToEmail = true;
                return;
            }

            // A request is made only when neither read nor write is granted, so having either one
            // is enough. If PackageManager is null, both comparisons are true and the request is
            // made.
            if (PackageManager?.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Permission.Granted
                && PackageManager?.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted)
            {
                string[] permissions = { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
                RequestPermissions(permissions, REQUEST_CODE);
            }
            else
            {
                _readyToEmail = true;
            }
        }

        /// <summary>
        /// Only the first entry of the permission results is checked. A denial clears the flag and
        /// shows the settings dialog; a grant starts the email directly.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == REQUEST_CODE)
            {
                if (permissions.Length > 0 && grantResults.Length > 0 &&
                    (permissions[0].Equals(Manifest.Permission.WriteExternalStorage) ||
                    permissions[0].Equals(Manifest.Permission.ReadExternalStorage)))
                {
                    // Permission to be off and user presses Yes to Turn Storage Settings back on
                    if (grantResults[0] != Permission.Granted)
                    {
                        _readyToEmail = false;
                        SystemStorageSettingsOffDialog();
                    }
                    else
                        StartEmailActivity();
                }
            }
        }

        /// <summary>
        /// Shows a dialog to inform the user that the app's storage permissions are off.
        /// </summary>
        private void SystemStorageSettingsOffDialog()
        {
            // Shown on the UI thread. The action callback closes the popup before opening
            // settings.
            SafeRunOnUiThread(() =>
            {
                var customPopUp = new GenericModalViewWithImageDialog();
                customPopUp.Create(Resource.Drawable.mdr_Storage_big, ModalViewModel.SystemStorageSettingsOffViewModel,
                    (s, e) =>
                    {
                        customPopUp.Dismiss(s, EventArgs.Empty);
                        try
                        {
                            // Opens the device's storage settings directly (API >= 26)
                            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                            {
                                var intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
                                intent.AddFlags(ActivityFlags.NewTask);
                                intent.AddCategory(Intent.CategoryDefault);
                                intent.SetData(global::Android.Net.Uri.FromParts("package", Application.Context.PackageName, null));
                                intent.PutExtra(global::Android.Provider.Settings.ExtraAppPackage, Application.Context.PackageName);
                                StartActivity(intent);
                            }
                            // Opens the system settings for the specific app as the storage settings can't be accessed directly (API < 26)
                            else
                            {
                                // Common keys: https://developer.android.com/reference/android/provider/Settings?hl=en#ACTION_APPLICATION_SETTINGS
                                var intent = new Intent(global::Android.Provider.Settings.ActionApplicationSettings);
                                // Below O, this opens the general application settings, passing
                                // the package name under two keys.
                                intent.AddFlags(ActivityFlags.NewTask);
                                intent.AddCategory(Intent.CategoryDefault);
                                intent.PutExtra(global::Android.Provider.Settings.ExtraAppPackage, Application.Context.PackageName);
                                intent.PutExtra("app_package", Application.Context.PackageName);
                                // Also passes the app's uid.
                                intent.PutExtra("app_uid", this.ApplicationInfo.Uid);
                                StartActivity(intent);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure to open settings is logged under TAG and not shown to the
                            // user.
                            LogHelper.Error(TAG, new Exception("Error opening storage settings", ex));
                        }
                    }, null, null);
            });
        }
    }
}
