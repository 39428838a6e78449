/*
 * Gives a screen a sync button and the UI reactions to sync progress. The click handler is
 * attached in OnResume and removed in OnPause. A click sets _manualSync and calls StartSync. When
 * the device is connected, StartSync flags manual sync on the download and upload services and
 * starts the spinner. It then either forces the next run of a waiting or suspended download
 * service, or runs both services at once on a background thread. The DownloadService_ handlers
 * move to the UI thread, show failure dialogs only while connected, and call FinishSync where
 * needed. FinishSync clears IsSyncing and _manualSync and restores the button. The dialog
 * properties build a fresh dialog each time, and their retry callbacks restart sync.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Widget;
using Android.Views.Animations;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using Xamarin.Android.Net;

using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	public class SyncButtonBaseActivity : MindaMobileBaseActivity
	{
		public SyncButtonViewModel SyncButtonViewModel { get; set; }

		/// <summary>
		/// The animation is loaded on first use and then reused.
		/// </summary>
		private Animation rotateAboutCenterAnimation;

		/// <summary>
		/// This is true from a click until FinishSync runs. It blocks repeat clicks, and it decides
		/// whether the refresh-fail and suspended handlers show dialogs.
		/// </summary>
		protected bool _manualSync;
		/// <summary>
		/// Only the animal note handlers track their dialog here, so at most one of those two
		/// dialogs is open at a time.
		/// </summary>
		protected AlertDialog _currentDialog;

		protected Button SyncButton
		{
			get { return FindViewById<Button>(Resource.Id.SyncButton); }
		}

		protected override void OnResume()
		{
			base.OnResume();

			// If a sync is already running when the screen comes back, the spinner is restored.
			if (MindaApplication.DownloadService.IsSyncing)
			{
				this.AnimateSync();
			}

			// The handler is attached on each resume and removed on each pause; without the
			// removal, every resume would add another handler.
			SyncButton.Click += SyncButton_Click;
		}

		protected override void OnPause()
		{
			SyncButton.Click -= SyncButton_Click;
			base.OnPause();
		}

		private void SyncButton_Click(object sender, EventArgs e)
		{
			// Further clicks are ignored while a manual sync is still pending.
			if (_manualSync)
				return;
			
			_manualSync = true;

			TroubleshootingSupportService.Instance
				.RecordEvent(EventCategory.Sync, "Manual sync");
			this.StartSync(userInitiated: true);
		}

		protected void DownloadService_AnimalNoteCategorySyncFail()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (MindaApplication.ConnectivityService.IsConnected)
					{
						CloseDialog();
						_currentDialog = this.SyncButtonViewModel.AnimalNoteCategoryDataLoadFailedDialog
							.Build(this);
						_currentDialog.Show();
					}
				});
			}
			catch (ObjectDisposedException ex) {}
		}

		protected void DownloadService_AnimalNotesSyncFail()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (MindaApplication.ConnectivityService.IsConnected)
					{
						CloseDialog();
						_currentDialog = this.SyncButtonViewModel.AnimalNotesDataLoadFailedDialog
							.Build(this);
						_currentDialog.Show();
					}
				});
			}
			catch (ObjectDisposedException ex) {}
		}

		protected void CloseDialog()
		{
			if (_currentDialog != null)
			{
				_currentDialog.Dismiss();
				_currentDialog = null;
			}
		}

		protected void DownloadService_GroupsSyncFail()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (MindaApplication.ConnectivityService.IsConnected)
					{
						// This dialog is not stored in _currentDialog, so CloseDialog never
						// dismisses it and repeated failures can stack dialogs.
						this.SyncButtonViewModel.GroupsSyncFailedDialog.Build(this).Show();
					}
				});
			}
			catch (ObjectDisposedException ex) {}
		}

		protected void DownloadService_ChecklistsSyncFail()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (MindaApplication.ConnectivityService.IsConnected)
					{
						this.SyncButtonViewModel.ChecklistsSyncFailedDialog.Build(this).Show();
					}
				});
			}
			catch (ObjectDisposedException ex) {}
		}

        protected void DownloadService_TempTagsSyncFail()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (MindaApplication.ConnectivityService.IsConnected)
					{
						this.SyncButtonViewModel.TempTagsSyncFailedDialog.Build(this).Show();
					}
				});
			}
			catch (ObjectDisposedException ex) {}
		}

		/// <summary>
		/// The base version does nothing; subclasses can override it.
		/// </summary>
		protected virtual void DownloadService_RefreshSuccess()
		{

		}

		protected void DownloadService_RefreshStart()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					AnimateSync();
				});
			}
			catch (ObjectDisposedException ex) {}
		}

		protected void DownloadService_RefreshFail(DownloadService.RefreshFailReason reason)
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (_manualSync && MindaApplication.ConnectivityService.IsConnected)
					{
						// The null-conditional call tolerates an override of GetSyncFailDialog
						// that returns null.
						GetSyncFailDialog(reason)?.Show();
					}

					FinishSync();
				});
			}
			catch (ObjectDisposedException ex)
			{
			}
			catch
			{
				FinishSync();
			}
		}

		protected void DownloadService_Suspended()
		{
			try {
				SafeRunOnUiThread(() =>
				{
					if (_manualSync && !MindaApplication.ConnectivityService.IsConnected)
					{
						// Here the dialog appears only for a manual sync while offline.
						SyncFailNoInternetConnectionDialog.Show();
					}

					FinishSync();
				});
			}
			catch (ObjectDisposedException ex) {}
			catch { FinishSync(); }
		}

		protected void StartSync(bool userInitiated = false)
		{
			var app = this.MindaApplication;
			if (app.ConnectivityService.IsConnected)
			{
				app.DownloadService.IsManualSync = userInitiated;
				app.UploadService.IsManualSync = userInitiated;

				
				AnimateSync();

				// When the download service is Waiting or Suspended, both services are told to run
				// next. In any other state, both run now, with the download awaited before the
				// upload starts.
				if (app.DownloadService.State == BackgroundWorker.WorkerStates.Waiting
					|| app.DownloadService.State == BackgroundWorker.WorkerStates.Suspended)
				{
					app.DownloadService.ForceNext();
					app.UploadService.ForceNext();
				}
				else
				{
					ThreadHelper.RunOnBackgroundThread(async () =>
					{
						await app.DownloadService.JustDoItAsync();
						await app.UploadService.JustDoItAsync();
					});
				}

				// Holding pen sync is requested on every connected start, and IsSyncing is set
				// only after the work is dispatched.
				app.HoldingPenDownloadService.DoBackgroundSync(null, true);
				app.DownloadService.IsSyncing = true;
			}
			else
			{
				SafeRunOnUiThread(() =>
				{
					// When offline, the no-internet dialog is shown and the button is reset
					// straight away.
					SyncFailNoInternetConnectionDialog.Show();
					FinishSync();
				});
			}
		}

		protected void AnimateSync()
		{
			// A non-clickable button means the spinner is already running, since this method
			// clears Clickable and only FinishSync sets it again.
			if (!SyncButton.Clickable)
				return;

			SafeRunOnUiThread(() =>
			{
				SyncButton.ClearAnimation();
				if (rotateAboutCenterAnimation == null)
				{
					rotateAboutCenterAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.rotate_about_center);
				}

				SyncButton.Clickable = false;
				SyncButton.StartAnimation(rotateAboutCenterAnimation);
				// An alpha of 100 out of 255 dims the button while syncing.
				SyncButton.Background.SetAlpha(100);
				SyncButton.Enabled = false;
			});
		}

		protected virtual void FinishSync()
		{
			// Sync state is reset on the calling thread; only the button changes are marshalled to
			// the UI thread.
			MindaApplication.DownloadService.IsSyncing = false;

			_manualSync = false;

			SafeRunOnUiThread(() =>
			{
				SyncButton.Enabled = true;
				SyncButton.ClearAnimation();
				SyncButton.Background.SetAlpha(255);
				SyncButton.Clickable = true;
			});
		}

		public AlertDialog HerdUnavailableDialog
		{
			get
			{
				return this.SyncButtonViewModel.HerdUnavailableDialog.Build(this, (a, b) =>
				{
					// When the dialog's button is pressed and the view model has no current herd,
					// the saved herd selection is cleared.
					if (SyncButtonViewModel.CurrentHerd == null)
					{
						Settings.SelectedHerdBPNumber = null;
					}
				});
			}
		}

		public AlertDialog FarmUnavailableDialog
		{
			get
			{
				return this.SyncButtonViewModel.FarmUnavailableDialog.Build(this);
			}
		}

		public AlertDialog NoPaddocksDialog
		{
			get
			{
				return this.SyncButtonViewModel.NoPaddocksDialog.Build(this);
			}
		}

		public AlertDialog RequiredToSyncFeatureDialog
		{
			get
			{
				return this.SyncButtonViewModel.RequiredToSyncFeatureDialog.Build(
					this,
					(a, b) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							// This retry starts a sync only when none is already running.
							if (!MindaApplication.DownloadService.IsSyncing)
							{
								StartSync();
							}
						});
					});
			}
		}

		public AlertDialog SyncFailNoInternetConnectionDialog
		{
			get
			{
				return this.SyncButtonViewModel.NoInternetConnectionDialog.Build(
					this,
					(a, b) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							// This retry calls StartSync unconditionally; if the device is still
							// offline, that shows this dialog again.
							StartSync();
						});
					});
			}
		}

		public virtual AlertDialog GetSyncFailDialog(DownloadService.RefreshFailReason reason)
		{
			switch (reason)
			{
				case DownloadService.RefreshFailReason.NotSignedIn:
					return this.SyncButtonViewModel.NotSignedInDialog.Build(this);
				case DownloadService.RefreshFailReason.DownloadingHerdsAndFarmsFailed:
					return this.SyncButtonViewModel.DownloadingHerdsAndFarmsFailedDialog.Build(this,
					(s, e) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							// Setting _manualSync makes a repeat failure show a dialog again.
							_manualSync = true;
							StartSync();
						});
					});
				case DownloadService.RefreshFailReason.DownloadingAnimalsFailed:
					return this.SyncButtonViewModel.DownloadingAnimalsFailedDialog.Build(this,
					(s, e) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							_manualSync = true;
							StartSync();
						});
					});
				case DownloadService.RefreshFailReason.DownloadingPaddocksFailed:
					return this.SyncButtonViewModel.DownloadingPaddocksFailedDialog.Build(this,
					(s, e) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							_manualSync = true;
							StartSync();
						});
					});
				default:
					// Every reason not matched above falls back to this dialog.
					return this.SyncButtonViewModel.MINDAWebErrorLoadingHerdsDialog.Build(this,
					(s, e) =>
					{
						ThreadHelper.RunOnBackgroundThread(() =>
						{
							_manualSync = true;
							StartSync();
						});
					});
			}
		}
	}
}
