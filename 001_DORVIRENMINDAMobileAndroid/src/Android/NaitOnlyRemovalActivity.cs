/*
 * Shows recent removal events for the current herd and lets the user start a new removal or open
 * an existing one. OnCreate loads the layout and wires the buttons. OnResume subscribes to the
 * download and upload services and calls Bind, which loads events on a pool thread. The view
 * model's ItemsChanged event then fills the list on the UI thread. Each click handler checks and
 * disables interaction so that repeated taps are ignored, and OnResume turns interaction back on.
 */
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Portrait only; because orientation changes are declared as handled, turning the device does
    /// not recreate the activity.
    /// </summary>
    [Activity(Label = "Start", Theme = "@style/Theme.Splash", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class NaitOnlyRemovalActivity : SyncButtonBaseActivity
    {
        /// <summary>
        /// Created on the first ItemsChanged and reused afterwards, so later changes only swap its
        /// data.
        /// </summary>
        NaitOnlyRemovalEventsListAdapter _naitOnlyRemovalEventsAdapter;

        public NaitOnlyRemovalViewModel ViewModel { get; set; }

        /// <summary>
        /// These view properties call FindViewById on every access, so they work only after
        /// SetContentView has run in OnCreate.
        /// </summary>
        protected RecyclerView RecentEventsList => FindViewById<RecyclerView>(Resource.Id.RecentEventsList);

        TextView _screenTitle => FindViewById<TextView>(Resource.Id.activityTitle);
        Button _removalButton => FindViewById<Button>(Resource.Id.nextButton);

        protected LinearLayout HomeNavigationBanner => FindViewById<LinearLayout>(Resource.Id.detail_sync_banner);
        protected Button HomeNavigationButton => FindViewById<Button>(Resource.Id.detail_sync_button);
        protected TextView HomeNavigationText => FindViewById<TextView>(Resource.Id.detail_sync_text);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.naitonlyremoval_activity);

            Initialise();
        }

        /// <summary>
        /// ViewModel must already be assigned here, because this method reads it directly.
        /// </summary>
        protected void Initialise()
        {
            HomeNavigationBanner.Visibility = ViewStates.Visible;

            HomeNavigationButton.Click += HomeNavigation_Click;

            HomeNavigationText.Enabled = true;
            HomeNavigationText.Click += HomeNavigation_Click;

            // Runs before Title and ButtonText are read, so both come from the reset session.
            ViewModel.ResetSession();

            SyncButton.Visibility = ViewStates.Visible;

            Title = _screenTitle.Text = ViewModel.Title;

            RecentEventsList
                .SetLayoutManager(new LinearLayoutManager(this));

            RecentEventsList
                .SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));

            _removalButton.Text = ViewModel.ButtonText;

            _removalButton.Click += (sender, e) =>
            {
                // The first tap disables interaction, so any tap before OnResume re-enables it
                // returns here.
                if (!InteractionEnabled)
                    return;

                DisableInteraction();

                Intent intent;

                // With an introduction due, the event is queued and the introduction screen opens;
                // otherwise the event starts at once and the flow goes straight to the date
                // screen.
                if (ViewModel.ShouldSeeIntroduction)
                {
                    ViewModel.QueueRemovalEvent();

                    intent = new Intent(this, typeof(NaitOnlyIntroductionActivity));
                }
                else
                {
                    ViewModel.StartRemovalEvent();

                    intent = new Intent(this, typeof(NaitOnlyRemovalDateActivity));
                }

                StartActivity(intent);
            };

            ViewModel.ItemsChanged += ViewModel_ItemsChanged;

            FindViewById<Button>(Resource.Id.titleBack)
                .Click += BackButton_Click;
        }

        void HomeNavigation_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            // Both the previous and the current section are set to Lookup, so the home screen
            // opens on Lookup.
            Settings.PreviousSection = MindaSection.Lookup;
            Settings.CurrentSection = MindaSection.Lookup;

            // Marks that this screen is leaving for another activity; OnResume clears the flag
            // again.
            ChangingActivity = true;

            var intent = new Intent(ApplicationContext, typeof(HomeActivity));
            // ClearTop with SingleTop reuses an existing HomeActivity and removes the activities
            // above it instead of stacking a new copy.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            StartActivity(intent);
        }

        void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            Finish();
        }

        void ViewModel_ItemsChanged()
        {
            SafeRunOnUiThread(() =>
            {
                if (_naitOnlyRemovalEventsAdapter == null)
                {
                    // The adapter holds the click callback, so tapping a row goes to
                    // RecentEvents_ItemClicked.
                    _naitOnlyRemovalEventsAdapter = new NaitOnlyRemovalEventsListAdapter(this, ViewModel.RecentEvents, RecentEvents_ItemClicked);
                    RecentEventsList.SetAdapter(_naitOnlyRemovalEventsAdapter);
                }
                else
                    _naitOnlyRemovalEventsAdapter.SetData(ViewModel.RecentEvents);

                // Replaces the loading view that Bind shows while events have not been loaded yet.
                FindViewById(Resource.Id.resultsLoadingView).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.resultsLayoutView).Visibility = ViewStates.Visible;
                RecentEventsList.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// For example, a RemovalGroup marked ReadyForUpload with EditUnsentEvents on opens the
        /// summary for editing with "Edit unsent event". With the feature off, the same group
        /// neither edits nor matches Uploaded, so interaction is re-enabled and nothing opens, but
        /// the view entry is still logged.
        /// </summary>
        void RecentEvents_ItemClicked(RecentNaitOnlyRemovalDateGroupModel model)
        {
            if (!InteractionEnabled)
                return;
            DisableInteraction();

            var isEditing = false;
            RecentNaitOnlyRemovalGroupModel group;
            var logEntry = "View recent removal event details";

            if (model.RemovalGroup != null)
            {
                group = model.RemovalGroup;
                if (group.Status == EventStatus.ReadyForUpload && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
                {
                    isEditing = true;
                    logEntry = "Edit unsent event";
                }
            }
            else if (model.RemovalPendingGroup != null)
            {
                // A pending group always opens for editing, whatever its status.
                group = model.RemovalPendingGroup;
                logEntry = "Edit recovered batch";
                isEditing = true;
            }
            else
            {
                // A row with neither group returns here without logging anything.
                EnableInteraction();
                return;
            };

            if (isEditing)
            {
                ViewModel.BeginEditEvent(group);

                var intent = new Intent(this, typeof(NaitOnlyRemovalEventSummaryActivity));
                // Tells the summary screen that it is editing an event that already exists.
                intent.PutExtra("IsEditingUnsent", true);
                StartActivity(intent);
            }
            else if(group.Status == EventStatus.Uploaded)
            {
                // The detail screen reads the event and its type from the session, so both are set
                // before it starts.
                Session.CurrentNaitOnlyEvent = (NaitOnlyEvent)NaitOnlyRemovalEvent.CopyFrom(group.Event);
                Session.CurrentNaitOnlyEventType = NaitOnlyType.Removal;

                var intent = new Intent(this, typeof(ExpandRecentNaitOnlyRemovalEventActivity));
                StartActivity(intent);
            }
            else
            {
                EnableInteraction();
            }

            // Reached by every path that has a group, including the one where no screen opened.
            TroubleshootingSupportService
                .Instance
                .RecordEvent(EventCategory.NaitOnly,
                    logEntry);
        }

        protected override void OnResume()
        {
            // Returning from any screen this activity started makes its buttons respond again.
            ChangingActivity = false;
            EnableInteraction();

            base.OnResume();

            // Each subscription here is matched by a removal in OnPause, so a paused screen gets
            // no service callbacks.
            MindaApplication.DownloadService.RefreshStart += DownloadService_RefreshStart;
            MindaApplication.DownloadService.RefreshFail += DownloadService_RefreshFail;
            MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;
            MindaApplication.DownloadService.Suspended += DownloadService_Suspended;

            // Starts the sync animation if a sync began before this screen resumed.
            if (MindaApplication.DownloadService.IsSyncing)
                AnimateSync();

            Bind();

            MindaApplication.UploadService.UploadSuccess += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadStart += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadFail += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadsCompleted += UploadService_UploadsCompleted;
        }

        protected virtual void UploadService_StatusChanged()
        {
            SafeRunOnUiThread(() =>
            {
                Bind();
            });
        }

        /// <summary>
        /// The count is not used; finishing uploads only triggers a rebind.
        /// </summary>
        void UploadService_UploadsCompleted(int count)
        {
            UploadService_StatusChanged();
        }

        protected override void OnPause()
        {
            MindaApplication.DownloadService.RefreshStart -= DownloadService_RefreshStart;
            MindaApplication.DownloadService.RefreshFail -= DownloadService_RefreshFail;
            MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;
            MindaApplication.DownloadService.Suspended -= DownloadService_Suspended;
            MindaApplication.UploadService.UploadSuccess -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadStart -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadFail -= UploadService_StatusChanged;
            MindaApplication.UploadService.UploadsCompleted -= UploadService_UploadsCompleted;

            base.OnPause();
        }

        void Bind()
        {
            // Loading runs on a pool thread and only the view update goes back to the UI thread.
            // The list itself is filled through ItemsChanged.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();

                SafeRunOnUiThread(() =>
                {
                    FindViewById<TextView>(Resource.Id.unsentCountText).Text = ViewModel.UnsentEventsText;
                });
            });
            // This runs straight after the work item is queued, so before the first load the
            // loading view shows while the pool thread is still working.
            if (!ViewModel.HasLoadedEvents)
                SafeRunOnUiThread(() =>
                {
                    FindViewById(Resource.Id.resultsLoadingView).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.resultsLayoutView).Visibility = ViewStates.Gone;
                });
        }

        protected override void FinishSync()
        {
            base.FinishSync();

            // Bind is marshalled to the UI thread after the base sync handling, so the list and
            // unsent count refresh once a sync ends.
            SafeRunOnUiThread(() =>
            {
                Bind();
            });
        }

        protected override void DownloadService_RefreshSuccess()
        {
            try
            {
                SafeRunOnUiThread(() =>
                {
                    FinishSync();
                });
            }
            catch (ObjectDisposedException) { /* ignore */ }
            catch
            {
                FinishSync();
            }
        }

        public override AlertDialog GetSyncFailDialog(DownloadService.RefreshFailReason reason)
        {
            // With NoAnimals the dialog is built from the current herd's name; any other reason
            // uses the base dialog.
            if(reason == DownloadService.RefreshFailReason.NoAnimals)
            {
                var herd = ViewModel.CurrentHerd;
                return DialogContentHelper.Build(
                    SyncButtonViewModel.GetNoAnimalsDialog(herd.Name),
                    this
                );
            }
            return base.GetSyncFailDialog(reason);
        }
    }
}
