/*
 * Runs the register screen for this event type. It shows recent events loaded off the UI thread, a
 * count of unsent events, and a button that starts a new register flow, either through an
 * introduction screen or straight to the birth date screen. OnCreate inflates the layout, and
 * Initialise wires the buttons, resets the view model session and subscribes to ItemsChanged,
 * which builds or refreshes the list adapter. OnResume subscribes to download and upload service
 * events and calls Bind, and OnPause removes exactly those handlers, so the two lists must stay
 * paired. Click handlers check InteractionEnabled and then disable interaction, and OnResume turns
 * it back on.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using RecyclerViewHideKeyboardScrollListener = DORVIREN.MINDAMobile.Android.Adapters.RecyclerViewHideKeyboardScrollListener;
using DORVIREN.MINDASuite.Core.Services;
using static DORVIREN.MINDAMobile.Core.Services.TroubleshootingSupportService;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using static DORVIREN.MINDAMobile.Core.Services.DownloadService;
using Calligraphy;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Portrait only, and because Orientation is declared in ConfigurationChanges, Android does not
    /// recreate the activity on an orientation change.
    /// </summary>
    [Activity(Label = "Start", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class NaitOnlyRegisterActivity : SyncButtonBaseActivity
    {
        public NaitOnlyRegisterViewModel ViewModel { get; set; }

        /// <summary>
        /// These view properties call FindViewById on every access instead of caching the view.
        /// </summary>
        protected RecyclerView RecentEventsList => FindViewById<RecyclerView>(Resource.Id.recentEventsList);
        private TextView ScreenTitle => FindViewById<TextView>(Resource.Id.screenTitle);
        protected LinearLayout HomeNavigationBanner => FindViewById<LinearLayout>(Resource.Id.home_navigation_panel);
        protected Button HomeNavigationButton => FindViewById<Button>(Resource.Id.home_navigation_panel_button);
        protected TextView HomeNavigationText => FindViewById<TextView>(Resource.Id.home_navigation_panel_text);

        /// <summary>
        /// Stays null until the first ItemsChanged, which creates it; later changes only pass new
        /// data to it.
        /// </summary>
        private NaitOnlyRegisterEventsListAdapter _naitOnlyRegisterEventsAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.naitonly_register_events);
            Initialise();
        }

        protected void Initialise()
        {
            // Show home navigation banner
            HomeNavigationBanner.Visibility = ViewStates.Visible;
            HomeNavigationButton.Click += HomeNavigation_Click;
            HomeNavigationText.Enabled = true;
            HomeNavigationText.Click += HomeNavigation_Click;

            ViewModel.ResetSession();

            SyncButton.Visibility = ViewStates.Visible;

            Title = ScreenTitle.Text = ViewModel.Title;

            RecentEventsList.SetLayoutManager(new LinearLayoutManager(this));
            RecentEventsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(this));

            FindViewById<Button>(Resource.Id.beginRegister).Text = ViewModel.ButtonText;
			// Because interaction is disabled here, a double tap starts only one activity. It is
			// re-enabled when this screen resumes.
			FindViewById<Button>(Resource.Id.beginRegister).Click += delegate
			{
                if (!InteractionEnabled) return;
				DisableInteraction();

				Intent beginAction;
                // When the introduction is due, the event is queued and the introduction screen
                // comes first; otherwise the event starts at once and the birth date screen opens.
                if (ViewModel.ShouldSeeIntroduction)
                {
                    ViewModel.QueueRegisterEvent();
                    beginAction = new Intent(this, typeof(NaitOnlyIntroductionActivity));
                }
                else
                {
					ViewModel.StartRegisterEvent();
					beginAction = new Intent(this, typeof(NaitOnlyBirthDateActivity));
				}

                StartActivity(beginAction);
			};

			// The handler does all its view work through SafeRunOnUiThread, so this event may be
			// raised from any thread.
			ViewModel.ItemsChanged += ViewModel_ItemsChanged;
			FindViewById<Button>(Resource.Id.back).Click += BackButton_Click;
		}

        private void HomeNavigation_Click(object sender, EventArgs e)
        {
            if (InteractionEnabled)
            {
                DisableInteraction();
                // Both the previous and current section are set to Lookup before going home.
                Settings.PreviousSection = MindaSection.Lookup;
                Settings.CurrentSection = MindaSection.Lookup;
                ChangingActivity = true;

                Intent homeActivity;
                
                homeActivity = new Intent(ApplicationContext, typeof(HomeActivity));
                // ClearTop with SingleTop reuses an existing HomeActivity in the back stack and
                // clears the activities above it, including this one, instead of stacking a new
                // home screen.
                homeActivity.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                StartActivity(homeActivity);
            }
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled) return;
            DisableInteraction();

            Finish();
        }

        private void ViewModel_ItemsChanged()
        {
			SafeRunOnUiThread(() =>
			{
				// The first call creates the adapter with the item click callback; later calls
				// only replace its data. Either way, the loading indicator is then swapped for the
				// list.
				if (_naitOnlyRegisterEventsAdapter == null)
				{
					_naitOnlyRegisterEventsAdapter = new NaitOnlyRegisterEventsListAdapter(this, ViewModel.RecentEvents, RecentEvents_ItemClicked);
					RecentEventsList.SetAdapter(_naitOnlyRegisterEventsAdapter);
				}
				else
				{
					_naitOnlyRegisterEventsAdapter.SetData(ViewModel.RecentEvents);
				}
				FindViewById(Resource.Id.loadingRecentEvents).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.events).Visibility = ViewStates.Visible;
				RecentEventsList.Visibility = ViewStates.Visible;
			});
        }

        private void RecentEvents_ItemClicked(RecentNaitOnlyRegisterDateGroupModel model)
        {
            if (!InteractionEnabled) return;
			DisableInteraction();

            // RegisterGroup is edited only when it is ReadyForUpload and the EditUnsentEvents
            // feature is on. RegisterPendingGroup is always edited. For example, an Uploaded
            // RegisterGroup is not edited and opens the expanded detail view.
            var shouldEditEvent = false;

            RecentNaitOnlyRegisterGroupModel group;
			var action = "View recent register event details";

			if (model.RegisterGroup != null)
            {
                group = model.RegisterGroup;

                if ((group.Status == Core.Domain.EventStatus.ReadyForUpload) &&
                    FeatureManager.IsOtherFeatureEnabled(Core.Utilities.OtherFeature.EditUnsentEvents))
                {
                    shouldEditEvent = true;
                    action = "Edit unsent event - register";
                }
			}
            else if (model.RegisterPendingGroup != null)
            {
                group = model.RegisterPendingGroup;
				action = "Edit recovered batch - register";
				shouldEditEvent = true;
            }
            else
            {
                // No activity starts on this path, so OnResume will not run; interaction must be
                // re-enabled here or the screen stays locked.
                EnableInteraction();
                return;
            }

			if (shouldEditEvent)
			{
                ViewModel.BeginEditEvent(group);

				var intent = new Intent(this, typeof(NaitOnlyEventSummaryActivity));
				// Tells the summary screen that it is editing an unsent event rather than a new
				// one.
				intent.PutExtra("IsEditingUnsent", true);

				StartActivity(intent);
            }
            else if (group.Status == Core.Domain.EventStatus.Uploaded)
            {
                // Session carries the event and its type to the detail activity.
                Session.CurrentNaitOnlyEvent = Core.Domain.NaitOnlyRegisterEvent.CopyFrom(group.Event);
                Session.CurrentNaitOnlyEventType = Core.Domain.NaitOnlyType.Register;

				var intent = new Intent(this, typeof(ExpandRecentNaitOnlyRegisterEventActivity));

				StartActivity(intent);
			}

			else
			{
				// Covers a RegisterGroup that is neither editable nor Uploaded; nothing opens, so
				// interaction is restored and nothing is recorded.
				EnableInteraction();
				return;
			}

			// Reached only when an activity was started; the action text records which path was
			// taken.
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, action);
		}

		protected override void OnResume()
		{
			// Resetting the flags first means that returning from any child screen unlocks the
			// buttons.
			ChangingActivity = false;
			EnableInteraction();

			base.OnResume();

			MindaApplication.DownloadService.RefreshStart += DownloadService_RefreshStart;
			MindaApplication.DownloadService.RefreshFail += DownloadService_RefreshFail;
			MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;
			MindaApplication.DownloadService.Suspended += DownloadService_Suspended;

			// animate the sync button
			if (MindaApplication.DownloadService.IsSyncing)
			{
				// If a sync is already running when the screen returns, the sync animation is
				// resumed.
				AnimateSync();
			}

			Bind();

			MindaApplication.UploadService.UploadSuccess += UploadService_StatusChanged;
			MindaApplication.UploadService.UploadStart += UploadService_StatusChanged;
			MindaApplication.UploadService.UploadFail += UploadService_StatusChanged;
            MindaApplication.UploadService.UploadsCompleted += UploadService_UploadsCompleted;
		}

		/// <summary>
		/// Start, success and fail all share this handler; each one reloads the list and the unsent
		/// count.
		/// </summary>
		protected virtual void UploadService_StatusChanged()
		{
			SafeRunOnUiThread(() =>
			{
				Bind();
			});
		}

        /// <summary>
        /// The completed count is not used; it only triggers the same refresh.
        /// </summary>
        private void UploadService_UploadsCompleted(int count)
        {
            UploadService_StatusChanged();
        }

        protected override void OnPause()
		{
			// Removes exactly the handlers added in OnResume, so that a paused screen is not
			// updated by the services.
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

		private void Bind()
		{
			// Recent events load on a thread pool worker. The unsent count text is then set back
			// on the UI thread.
			ThreadPool.QueueUserWorkItem(w =>
			{
				ViewModel.LoadRecentEvents();

				SafeRunOnUiThread(() =>
				{
					FindViewById<TextView>(Resource.Id.unsentCount).Text = ViewModel.UnsentEventsText;
				});
			});

			// This is checked right after queuing the worker, so before the first load completes
			// the loading indicator replaces the list until ViewModel_ItemsChanged hides it.
			if (!ViewModel.HasLoadedEvents)
			{
				SafeRunOnUiThread(() =>
				{
					FindViewById(Resource.Id.loadingRecentEvents).Visibility = ViewStates.Visible;
					FindViewById(Resource.Id.events).Visibility = ViewStates.Gone;
				});
			}
		}

		protected override void FinishSync()
		{
			// After the base sync handling, the screen data is reloaded so that new results show.
			base.FinishSync();

			// update other info on screen
			SafeRunOnUiThread(() =>
			{
				Bind();
			});
		}

		protected override void DownloadService_RefreshSuccess()
		{
			try
			{
				// ObjectDisposedException is ignored. Any other exception falls back to calling
				// FinishSync directly on the current thread.
				SafeRunOnUiThread(() => FinishSync());
			}
			catch (ObjectDisposedException)
			{
				// ignore this
			}
			catch
			{
				FinishSync();
			}
		}

		public override AlertDialog GetSyncFailDialog(RefreshFailReason reason)
		{
			// A NoAnimals failure gets a dialog naming the current herd; every other reason uses
			// the base dialog.
			if (reason == RefreshFailReason.NoAnimals)
			{
				Herd currentHerd = ViewModel.CurrentHerd;
				return DialogContentHelper.Build(SyncButtonViewModel.GetNoAnimalsDialog(currentHerd.Name), this);
			}
			return base.GetSyncFailDialog(reason);
		}
	}
}
