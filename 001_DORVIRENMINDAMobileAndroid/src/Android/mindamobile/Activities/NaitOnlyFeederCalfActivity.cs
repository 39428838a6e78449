/*
 * Shows the recent feeder calf events for the NaitOnly section and routes taps to the new-event,
 * edit or detail screens. OnResume subscribes to the download and upload services and calls Bind,
 * which loads recent events on a pool thread, and the view model's ItemsChanged event then fills
 * or refreshes the list adapter on the UI thread. OnPause removes the same service handlers, so
 * sync and upload events are only handled while the activity is resumed. Each click handler checks
 * and then disables interaction before acting, and OnResume turns it back on, so repeated taps
 * during a screen change are ignored.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Threading;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using static DORVIREN.MINDAMobile.Core.Services.DownloadService;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Orientation changes are declared as handled, so a rotation does not recreate the activity
    /// and rerun OnCreate and Initialise.
    /// </summary>
    [Activity(Label = "Register", Theme = "@style/Theme.Splash", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class NaitOnlyFeederCalfActivity : SyncButtonBaseActivity
    {
        /// <summary>
        /// Initialise dereferences this straight away, so it has to be non-null by the time
        /// OnCreate runs.
        /// </summary>
        public NaitOnlyFeederCalfViewModel ViewModel { get; set; }
        /// <summary>
        /// Created on the first ItemsChanged and reused afterwards through SetData.
        /// </summary>
        NaitOnlyFeederCalfEventsListAdapter _naitOnlyFeederCalfEventsAdapter;
        /// <summary>
        /// These view properties call FindViewById on every access rather than caching the view.
        /// </summary>
        protected RecyclerView RecentEventsList => FindViewById<RecyclerView>(Resource.Id.naitFeederCalfRecentEventsList);
        TextView ScreenTitle => FindViewById<TextView>(Resource.Id.activity_title);
        protected LinearLayout HomeNavigationBanner => FindViewById<LinearLayout>(Resource.Id.home_navigation_banner);
        protected Button HomeNavigationButton => FindViewById<Button>(Resource.Id.home_navigation_button);
        protected TextView HomeNavigationText => FindViewById<TextView>(Resource.Id.home_navigation_text);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout has to be set before Initialise, because every view lookup there resolves
            // against it.
            SetContentView(Resource.Layout.nait_only_feeder_calf);
            Initialise();
        } 

        protected void Initialise()
        {
            HomeNavigationBanner.Visibility = ViewStates.Visible;
            HomeNavigationButton.Click += HomeNavigation_Click;
            HomeNavigationText.Enabled = true;
            HomeNavigationText.Click += HomeNavigation_Click;
            // The session is reset on each creation, before the title and button text are read
            // from the view model.
            ViewModel.ResetSession();
            SyncButton.Visibility = ViewStates.Visible;
            Title = ScreenTitle.Text = ViewModel.Title;
            RecentEventsList.SetLayoutManager(new LinearLayoutManager(this));
            RecentEventsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));

            FindViewById<Button>(Resource.Id.btn_newEvent).Text = ViewModel.ButtonText;
            FindViewById<Button>(Resource.Id.btn_newEvent).Click += (sender, e) =>
            {
                if (!InteractionEnabled) return;
                DisableInteraction();
                global::Android.Content.Intent intent;
                // When ShouldSeeIntroduction is true, the event is queued and the introduction
                // screen opens first. Otherwise the event is started and the birth date screen
                // opens directly. Interaction stays disabled until OnResume runs on return.
                if (ViewModel.ShouldSeeIntroduction)
                {
                    ViewModel.QueueFeederCalfEvent();
                    intent = new global::Android.Content.Intent(this, typeof(NaitOnlyIntroductionActivity));
                }
                else
                {
                    ViewModel.StartFeederCalfEvent();
                    intent = new global::Android.Content.Intent(this, typeof(NaitOnlyBirthDateActivity));
                }
                StartActivity(intent);            
            };
            // Unlike the service handlers, this subscription is made once at creation and is not
            // removed in OnPause.
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            FindViewById<Button>(Resource.Id.cancel_button).Click += BackButton_Click;
        }

        void HomeNavigation_Click(object sender, EventArgs e)
        {           
            if (InteractionEnabled)
            {
                DisableInteraction();
                // Both the previous and the current section are set to Lookup before returning
                // home.
                Settings.PreviousSection = MindaSection.Lookup;
                Settings.CurrentSection = MindaSection.Lookup;

                ChangingActivity = true;

                var intent = new global::Android.Content.Intent(ApplicationContext, typeof(HomeActivity));
                // ClearTop with SingleTop brings an existing HomeActivity to the front and removes
                // the activities above it, including this one, instead of stacking another home
                // screen.
                intent.AddFlags(global::Android.Content.ActivityFlags.ClearTop | global::Android.Content.ActivityFlags.SingleTop);
                StartActivity(intent);
            }
        }

        void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();
            Finish();
        }

        void ViewModel_ItemsChanged()
        {
            // Views are touched only inside SafeRunOnUiThread, so this handler can be raised from
            // any thread, such as the pool thread that Bind uses.
            SafeRunOnUiThread(() =>
            {
                //do a nullcheck on the adapter and then propegate the list
                if (_naitOnlyFeederCalfEventsAdapter == null)
                {
                    _naitOnlyFeederCalfEventsAdapter = new NaitOnlyFeederCalfEventsListAdapter(this, ViewModel.RecentEvents, RecentEvents_ItemClicked);
                    RecentEventsList.SetAdapter(_naitOnlyFeederCalfEventsAdapter);
                }
                else
                {
                    _naitOnlyFeederCalfEventsAdapter.SetData(ViewModel.RecentEvents);
                }

                // Hides the loading indicator that Bind shows while no events have loaded.
                FindViewById(Resource.Id.loading).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.layout_no_events).Visibility = ViewStates.Visible;
                RecentEventsList.Visibility = ViewStates.Visible;
            });
        }

        void RecentEvents_ItemClicked(RecentNaitOnlyFeederCalfDateGroupModel model)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();
            RecentNaitOnlyFeederCalfGroupModel group = null;
            bool editSent = false;
            string troubleshootingInfo = "View recent feeder calf event details";

            // FeederCalfGroup takes precedence, and the pending group is used only when it is
            // null. If neither is set, interaction is re-enabled and nothing is recorded.
            if (model.FeederCalfGroup != null)
            {
                group = model.FeederCalfGroup;
                // An unsent event opens for editing only when it is ReadyForUpload and the
                // EditUnsentEvents feature is on. Otherwise it falls through to the status checks
                // below.
                if (group.Status == EventStatus.ReadyForUpload && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
                {
                    editSent = true;
                    troubleshootingInfo = "Edit unsent event - feeder calf";
                }
            }
            else if (model.FeederCalfPendingGroup != null)
            {
                // Recovered pending groups always open in edit mode, with no feature check.
                group = model.FeederCalfPendingGroup;
                troubleshootingInfo = "Edit recovered batch - feeder calf";
                editSent = true;
            }
            else
            {
                EnableInteraction();
                return;
            }

            // Edit mode starts the edit on the view model and opens the summary screen flagged
            // with IsEditingUnsent. An Uploaded group opens the expanded view. Any other case
            // opens nothing and re-enables interaction. For example, a ReadyForUpload group with
            // the feature off ends in that last branch.
            if (editSent)
            {
                ViewModel.BeginEditEvent(group);
                var editIntent = new global::Android.Content.Intent(this, typeof(NaitOnlyFeederCalfEventSummaryActivity));
                editIntent.PutExtra("IsEditingUnsent", true);
                StartActivity(editIntent);
            }
            else if (group.Status == EventStatus.Uploaded)
            {
                Session.CurrentNaitOnlyEvent = NaitOnlyFeederCalfEvent.CopyFrom(group.Event);
                var intent = new global::Android.Content.Intent(this, typeof(ExpandRecentNaitOnlyFeederCalfEventActivity));
                StartActivity(intent);
            }
            else
            {
                EnableInteraction();
            }
            // Recorded for every model that had a group, including the case where no screen
            // opened.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, troubleshootingInfo);
        }

        protected override void OnResume()
        {
            // The flags are reset here because each click path disables interaction, and the home
            // path also sets ChangingActivity before leaving.
            ChangingActivity = false;
            EnableInteraction();
            base.OnResume();

            MindaApplication.DownloadService.RefreshStart += DownloadService_RefreshStart;
            MindaApplication.DownloadService.RefreshFail += DownloadService_RefreshFail;
            MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;
            MindaApplication.DownloadService.Suspended += DownloadService_Suspended;

            // Download handlers are detached while paused, so a sync that started during that time
            // is picked up here by starting the animation directly.
            if (MindaApplication.DownloadService.IsSyncing)
            {
                AnimateSync();
            }

            Bind();

            MindaApplication.UploadService.UploadSuccess += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadStart += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadFail += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadsCompleted += UploadService_UploadsCompleted;
        }

        /// <summary>
        /// Upload start, success and failure all route here, so the list and unsent text reload on
        /// each of them.
        /// </summary>
        protected virtual void UploadService_StatusChanged()
        {
            SafeRunOnUiThread(() =>
            {
                Bind();
            });
        }

        /// <summary>
        /// The completed count is not used. It simply triggers the same rebind.
        /// </summary>
        void UploadService_UploadsCompleted(int count)
        {
            UploadService_StatusChanged();
        }

        /// <summary>
        /// Removes exactly the handlers added in OnResume, which keeps subscriptions balanced over
        /// repeated resume and pause cycles.
        /// </summary>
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
            // Loading runs on the thread pool so the UI thread stays free, and the unsent-events
            // text is only updated after the load returns.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();
                SafeRunOnUiThread(() =>
                {
                    FindViewById<TextView>(Resource.Id.nait_unsent_text).Text = ViewModel.UnsentEventsText;
                });
            });
            // HasLoadedEvents is checked right after the work is queued, without waiting for it,
            // so the loading indicator is shown until the first load has happened.
            if (!ViewModel.HasLoadedEvents)
            {
                SafeRunOnUiThread(() =>
                {
                    FindViewById(Resource.Id.loading).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.layout_no_events).Visibility = ViewStates.Gone;
                });
            }
        }

        /// <summary>
        /// Runs the base sync completion first, then reloads the events on the UI thread.
        /// </summary>
        protected override void FinishSync()
        {
            base.FinishSync();
            SafeRunOnUiThread(() =>
            {
                Bind();
            return;
            });
        }

        /// <summary>
        /// A disposed activity is ignored. Any other failure while posting still calls FinishSync
        /// so the sync state is closed.
        /// </summary>
        protected override void DownloadService_RefreshSuccess()
        {
            try
            {
                SafeRunOnUiThread(() =>
                {
                    FinishSync();
                    Bind();
                });
            }
            catch (ObjectDisposedException)
            {
                //ignore
            }
            catch
            {
                FinishSync();
            }
        }

        public override AlertDialog GetSyncFailDialog(RefreshFailReason reason)
        {
            // Only NoAnimals gets a custom dialog, built with the current herd's name. Every other
            // reason uses the base dialog.
            if (reason == RefreshFailReason.NoAnimals)
            {
                var herd =  ViewModel.CurrentHerd;
                return DialogContentHelper.Build(SyncButtonViewModel.GetNoAnimalsDialog(herd.Name), this);
            }
            return base.GetSyncFailDialog(reason);
        }
    }
}
