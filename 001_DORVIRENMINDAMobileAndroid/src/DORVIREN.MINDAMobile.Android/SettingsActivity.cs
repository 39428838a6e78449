/*
 * Runs the settings screen. It binds seven switches to SettingsViewModel properties: tapping a row
 * flips its switch, and the switch's CheckedChange writes the view model. For background sync it
 * also resumes or suspends sync services. Done lets the view model raise its birth-ID prefix event
 * and then closes the screen, and Sign out asks for confirmation first. A long press on the
 * version label starts a database-backup email. On API levels 23 to 32 this first checks storage
 * permission and, if needed, requests it. It sends once permission is granted, or shows a modal
 * that opens the system settings if permission is refused. A cancelled email result removes the
 * external attachment.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(
        Label = "Settings",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : WorkflowStepBaseActivity
    {
        protected override bool AnalyticsNoSection => true;

        protected override string ScreenTitle
        {
            get { return this.ViewModel.Title; }
        }

        public SettingsViewModel ViewModel { get; set; }
        public GenericModalWithImageViewModel ModalViewModel { get; set; }

        /// <summary>
        /// Resolved from IoC on every access and cast with "as", so it is null if the registered
        /// EmailHelper is not an AndroidEmailHelper.
        /// </summary>
        private AndroidEmailHelper _emailHelper => IoC.Get<EmailHelper>() as AndroidEmailHelper;

        /// <summary>
        /// Set to true once storage permission is not needed or has been granted. The long-press
        /// handler reads it right after calling CheckAppStoragePermissions.
        /// </summary>
        private bool _readyToEmail;
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(SettingsActivity)}";
        /// <summary>
        /// The request code passed with the email chooser started in SendDatabaseBackup.
        /// </summary>
        const int DeleteExternalLocationResult = 3;
        /// <summary>
        /// The request code for the storage permission request, matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        private const int REQUEST_CODE = 1;

        public SettingsActivity() : base(Resource.Layout.Settings)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the flag is already in place while the base creation
            // runs.
            ForceHideBanner = true;
            base.OnCreate(savedInstanceState);
		}

        protected override void Initialise()
        {
            // Back is invisible and Next is Gone, so it takes no space, which leaves Done as the
            // only way out of this screen.
            Back.Visibility = ViewStates.Invisible;
            Next.Visibility = ViewStates.Gone;

            Done.Text = "Done";
            Done.Visibility = ViewStates.Visible;
            Done.Click += new EventHandler((sender, args) =>
            {
                // Disabled before Finish so that repeated taps cannot raise the view model event
                // twice.
                DisableInteraction();

                ViewModel.FireEventIfAutofillBirthIdPrefixChanged();
                this.Finish();
            });

            this.FindViewById(Resource.Id.NotificationSettings).Click += new EventHandler((sender, args) =>
            {
                if (!InteractionEnabled)
                    return;

                DisableInteraction();

                var intent = new Intent(this, typeof(NotificationSettingsActivity));
                StartActivity(intent);
            });

            this.FindViewById<RelativeLayout>(Resource.Id.SignOut).Click += new EventHandler((sender, args) =>
            {
                if (!InteractionEnabled)
                    return;

                DisableInteraction();

                // Each access to SignOutConfirmation builds a new dialog, and cancelling it
                // re-enables interaction.
                this.SignOutConfirmation.Show();
            });

            // The switches are set from the view model before any CheckedChange handler is
            // attached, so these starting values neither write back nor resume or suspend sync
            // services.
            this.FindViewById<Switch>(Resource.Id.RecordCalvingAssistanceSwitch).Checked = this.ViewModel.RecordCalvingAssistance;
            this.FindViewById<Switch>(Resource.Id.UseTemporaryTagColoursSwitch).Checked = this.ViewModel.UseTemporaryTagColours;
            this.FindViewById<Switch>(Resource.Id.BullForNaturalMatingsSwitch).Checked = this.ViewModel.RecordBullsForNaturalMatings;
            this.FindViewById<Switch>(Resource.Id.RecordFoetalCountSwitch).Checked = this.ViewModel.RecordFoetalCount;
            this.FindViewById<Switch>(Resource.Id.AutofillIdSequenceSwitch).Checked = this.ViewModel.AutofillIDSequence;
            this.FindViewById<Switch>(Resource.Id.BackgroundSyncSwitch).Checked = this.ViewModel.BackgroundSync;
            this.FindViewById<Switch>(Resource.Id.AutofillBirthIdSwitch).Checked = this.ViewModel.AutofillBirthIdPrefix;

            // The label shows the version name followed by the version code, so name 2.3 with code
            // 45 reads "2.3 (45)".
            var pInfo = PackageManager.GetPackageInfo(PackageName, 0);
            string version = pInfo.VersionName;
            int versionNumber = (int)pInfo.VersionCode;

            var appVersion = this.FindViewById<TextView>(Resource.Id.AppVersion);

            appVersion.Text = string.Format("{0} ({1})", version, versionNumber);
            appVersion.LongClickable = true;
            // CheckAppStoragePermissions sets _readyToEmail at once only when no request is
            // needed. When it raises a request, the backup is sent later from
            // OnRequestPermissionsResult after a grant.
            appVersion.LongClick += (s, e) =>
            {
                if (!InteractionEnabled)
                    return;

                DisableInteraction();

                CheckAppStoragePermissions();

                if (_readyToEmail)
                {
                    SendDatabaseBackup();
                }
                else
                {
                    // No confirmation dialog will run, so interaction is re-enabled here.
                    EnableInteraction();
                }
            };

            var tempTagLayout = this.FindViewById<LinearLayout>(Resource.Id.tempTagLayout);
            var recordCalvingAssitanceLayout = this.FindViewById<LinearLayout>(Resource.Id.recordCalvingAssitanceLayout);
            var useBullForMatingLayout = this.FindViewById<LinearLayout>(Resource.Id.useBullForMatingLayout);
            var autofillIdSequenceLayout = this.FindViewById<LinearLayout>(Resource.Id.autofillIdSequenceLayout);
            var foetalCountLayout = this.FindViewById<LinearLayout>(Resource.Id.foetalCountLayout);
            var backgroundSyncLayout = this.FindViewById<LinearLayout>(Resource.Id.backgroundSyncLayout);
            var autofillBirthIdSequenceLayout = this.FindViewById<LinearLayout>(Resource.Id.autofillBirthIdSequenceLayout);

            var tempTagSwitch = this.FindViewById<Switch>(Resource.Id.UseTemporaryTagColoursSwitch);
            var recordCalvingAssistanceSwitch = this.FindViewById<Switch>(Resource.Id.RecordCalvingAssistanceSwitch);
            var useBullSwitch = this.FindViewById<Switch>(Resource.Id.BullForNaturalMatingsSwitch);
            var autofillIdSwitch = this.FindViewById<Switch>(Resource.Id.AutofillIdSequenceSwitch);
            var recordFoetalCountSwitch = this.FindViewById<Switch>(Resource.Id.RecordFoetalCountSwitch);
            var backgroundSyncSwitch = this.FindViewById<Switch>(Resource.Id.BackgroundSyncSwitch);
            var autofillBirthIdPrefixSwitch = this.FindViewById<Switch>(Resource.Id.AutofillBirthIdSwitch);

            // Each row tap flips its switch, and the switch's CheckedChange does the write, so a
            // row tap and a direct switch tap follow the same path.
            tempTagLayout.Click += (sender, args) =>
            {
                tempTagSwitch.Checked = !tempTagSwitch.Checked;
            };

            tempTagSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.UseTemporaryTagColours = args.IsChecked;
            };

            recordCalvingAssitanceLayout.Click += (sender, args) =>
            {
                recordCalvingAssistanceSwitch.Checked =
                    !recordCalvingAssistanceSwitch.Checked;
            };

            recordCalvingAssistanceSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.RecordCalvingAssistance = args.IsChecked;
            };

            useBullForMatingLayout.Click += (sender, args) =>
            {
                useBullSwitch.Checked =
                    !useBullSwitch.Checked;
            };

            useBullSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.RecordBullsForNaturalMatings = args.IsChecked;
            };

            autofillIdSequenceLayout.Click += (sender, args) =>
            {
                autofillIdSwitch.Checked = !autofillIdSwitch.Checked;
            };

            autofillIdSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.AutofillIDSequence = args.IsChecked;
            };

            foetalCountLayout.Click += (sender, args) =>
            {
                recordFoetalCountSwitch.Checked = !recordFoetalCountSwitch.Checked;
            };

            recordFoetalCountSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.RecordFoetalCount = args.IsChecked;
            };

            backgroundSyncLayout.Click += (sender, args) =>
            {
                backgroundSyncSwitch.Checked = !backgroundSyncSwitch.Checked;
            };

            backgroundSyncSwitch.CheckedChange += (sender, args) =>
            {
                // Background sync takes effect at once: turning it on resumes the sync services
                // and turning it off suspends them.
                ViewModel.BackgroundSync = args.IsChecked;

                if (ViewModel.BackgroundSync)
                    MindaApplication.ResumeSyncServices();

                else
                    MindaApplication.SuspendSyncServices();
            };

            autofillBirthIdSequenceLayout.Click += (sender, args) =>
            {
                autofillBirthIdPrefixSwitch.Checked = !autofillBirthIdPrefixSwitch.Checked;
            };

            autofillBirthIdPrefixSwitch.CheckedChange += (sender, args) =>
            {
                ViewModel.AutofillBirthIdPrefix = args.IsChecked;
            };


        }

        void SignOut()
        {
            // The view model signs out first, then the screen closes.
            ViewModel.SignOut();

            Finish();
        }

        /// <summary>
        /// Builds the dialog from ViewModel.SignOutDialog. The positive action calls SignOut, no
        /// second action is given, and EnableInteraction is passed as the last callback.
        /// </summary>
        public AlertDialog SignOutConfirmation => DialogContentHelper.Build(
            ViewModel.SignOutDialog, this, (a, b) =>
                    {
                        SignOut();
                    }, null, EnableInteraction);

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Every request code that returns Canceled removes the external database attachment
            // left by the email flow.
            if ((int)resultCode == (int)Result.Canceled)
            {
                _emailHelper.RemoveExternalDatabaseAttachment();
            }
        }


        #region Database Export

        /// <summary>
        /// Prepares the email.
        /// </summary>
        private void SendDatabaseBackup()
        {
            // Asks for confirmation before anything is prepared. Only the positive action zips the
            // database and opens the email chooser, and EnableInteraction is passed as the closing
            // callback.
            DialogContentHelper.Build(
                ViewModel.DatabaseSnapshotSendDialog, this, (object s, DialogClickEventArgs e) =>
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(_emailHelper.DatabaseZipDirectoryOverride))
                            {
                                // If no directory has been specificed, select best option depending on OS version installed
                                // This must be at runtime to properly detect any app permissions granted from the system settings
                                _emailHelper.SetOverrideZipDirectory(this);
                            }

                            // Get the info for the email content
                            EmailDraftWithAttachment newEmail = TroubleshootingSupportService.Instance.PrepareDatabaseBackupEmail();

                            // Create the mail intent with all the email attributes AND WITH ATTACHMENT
                            Intent emailIntent = _emailHelper.CreateEmailIntent(this, newEmail);

                            // Start the intent and listen for its result
                            StartActivityForResult(Intent.CreateChooser(emailIntent, "Send email..."), DeleteExternalLocationResult);
                        }
                        catch (ActivityNotFoundException anfe)
                        {
                            // Generate email failed
                            // No applications can perform this action
                            LogHelper.Error(nameof(SettingsActivity), new Exception("Error sending backup database: No email handlers found", anfe));
                        }
                        catch (Exception newEx)
                        {
                            // Generic error
                            LogHelper.Error(nameof(SettingsActivity), new Exception("Unknown error sending backup database", newEx));
                        }
                    },
                null,
                EnableInteraction
            ).Show();
        }

        private void CheckAppStoragePermissions()
        {
            // Outside API 23 to 32 no runtime storage request is made, so SdkInt 22 or 33 sets the
            // flag and returns at once.
            if ((int)Build.VERSION.SdkInt < 23 || (int)Build.VERSION.SdkInt > 32)
            {
                _readyToEmail = true;
                return;
            }

            // A request is raised only when both permissions are missing. If read is granted and
            // write is not, the code goes to the else branch and is ready at once.
            if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Permission.Granted &&
             PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted)
            {
                var permissions = new String[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
                RequestPermissions(permissions, REQUEST_CODE);
            }
            else
            {
                _readyToEmail = true;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the first entry of permissions and grantResults is checked. With the array
            // built above, that entry is ReadExternalStorage.
            if (requestCode == REQUEST_CODE)
            {
                if (permissions[0].Equals(Manifest.Permission.WriteExternalStorage) ||
                    permissions[0].Equals(Manifest.Permission.ReadExternalStorage))
                {
                    if (grantResults[0] != Permission.Granted)
                    {
                        _readyToEmail = false;

                        // A refusal shows a modal that sends the user to system settings, since
                        // the request may not be shown again.
                        SystemStorageSettingsOffDialog();
                    }
                    else
                    {
                        _readyToEmail = true;
                        // A grant goes straight to the send confirmation, because the long-press
                        // handler has already finished.
                        SendDatabaseBackup();
                    }
                }
            }
        }

        private void SystemStorageSettingsOffDialog()
        {
            SafeRunOnUiThread(() =>
            {
                var modalComponent = new Components.GenericModalViewWithImageDialog();
                modalComponent.Create(Resource.Drawable.SystemStorageSettingsOff, ModalViewModel.SystemStorageSettingsOffViewModel, (s, e) =>
                {
                    // The modal is closed before the settings screen is opened.
                    modalComponent.Dismiss(s, EventArgs.Empty);

                    try
                    {
                        // Below API 26 the general application settings screen is opened with
                        // package and uid extras; from API 26 on, the app's own details page is
                        // opened through a package: URI.
                        if ((int)Build.VERSION.SdkInt < 26)
                        {
                            Intent intent = new Intent(global::Android.Provider.Settings.ActionApplicationSettings);
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.AddCategory(Intent.CategoryDefault);
                            intent.PutExtra(global::Android.Provider.Settings.ExtraAppPackage, Application.Context.PackageName);
                            intent.PutExtra("app_package", Application.Context.PackageName);
                            intent.PutExtra("app_uid", ApplicationInfo.Uid);

                            StartActivity(intent);
                        }
                        else
                        {
                            Intent intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.AddCategory(Intent.CategoryDefault);
                            intent.SetData(global::Android.Net.Uri.FromParts("package", Application.Context.PackageName, null));
                            intent.PutExtra(global::Android.Provider.Settings.ExtraAppPackage, Application.Context.PackageName);

                            StartActivity(intent);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failure to open settings is only logged, and the user stays on this
                        // screen.
                        LogHelper.Error(TAG, new Exception("Error opening storage settings", ex));
                    }
                }, null, null);
            });
        }

        #endregion
    }
}
