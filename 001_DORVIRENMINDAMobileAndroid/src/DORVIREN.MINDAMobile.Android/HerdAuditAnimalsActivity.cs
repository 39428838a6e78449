/*
 * Herd-audit screen that lists the animals recorded for an audit and lets the user find more
 * animals by a typed identifier or an EID scan. Each lookup is reduced to one error result using
 * PrioritisedErrorResults. No error leads to the found or not-in-group screen, NotFound leads to
 * the not-found screen, and other errors show dialogs. The animal list reloads on a pool thread
 * each time the screen resumes. AnimalsChanged is subscribed in OnResume and removed in OnPause,
 * and it rebinds the adapter on the UI thread. Removing an animal goes through a confirmation
 * dialog raised by the adapter's RemoveCommand.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(
		Label = "Animals",
		ConfigurationChanges = ConfigChanges.Orientation,
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class HerdAuditAnimalsActivity : ChooseAnimalActivity<HerdAuditAnimalsViewModel>
	{
		protected MindaListAdapter<HerdAuditAnimalModel> _animalsAdapter;
		protected AlertDialog CurrentDialog;

		public HerdAuditAnimalsActivity() 
			: base(Resource.Layout.HerdAuditAnimals)
		{
		}

		protected override bool ShowAnimalHeader
		{
			get { return false; }
		}

		protected override bool CanNext
		{
			get { return true; }
		}

		protected override string TAG
		{
			get { return $"{MobileAppConstants.TAG} {nameof(HerdAuditAnimalsActivity)}"; }
		}

		private RelativeLayout _addAnimalButtonLayout
		{
			get { return this.FindViewById<RelativeLayout>(Resource.Id.AddAnimalButtonLayout); }
		}

		protected ListView HerdAuditAnimals
		{
			get { return this.FindViewById<ListView>(Resource.Id.HerdAuditAnimals); }
		}

		private TextView _herdAuditGroupNameText
		{
			get { return this.FindViewById<TextView>(Resource.Id.HerdAuditGroupName); }
		}
		
		/// <summary>
		/// EID scans are ignored while an earlier scan is still being resolved.
		/// </summary>
		protected override bool EidScanningBlocked
		{
			get { return this.IsResolvingEidScan; }
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_herdAuditGroupNameText.Text = ViewModel.HerdAuditGroupName; 

			Next.Text = ViewModel.DoneText; 

			// The add tap does nothing while the lookup fields are empty, which matches the
			// disabled state set by UpdateActionButtons.
			_addAnimalButtonLayout.Click +=
				(s, e) =>
				{
					if (ViewModel.EmptyFields)
					{
						return;
					}
					FindAnimal(true);
				};

			SetUpAnimalAdapter();
		}
		protected override void Initialise()
		{
			// The flag is set before base.Initialise so the base setup sees it.
			IsSavedActivity = true;
			base.Initialise();
		}


		protected override void EidScanned(object sender, Core.Events.EidScannedEventArgs e)
		{
			// Scans that DidPerformScan rejects are dropped. FindAnimal touches views and starts
			// activities, so it is run on the UI thread.
			if (!DidPerformScan(e.Eid))
			{
				return;
			}
			SafeRunOnUiThread(() =>
			{
				FindAnimal();
			});
		}

		protected override void NextButton_Click(object sender, EventArgs e)
		{
			// In edit mode the screen returns to its caller, which is the summary; otherwise it
			// moves forward to a new summary.
			if (IsEdit)
			{
				Finish();
			}
			else
			{
				StartActivity(new Intent(this, typeof(HerdAuditSummaryActivity)));
			}

		}

		protected override void OnResume()
		{
			base.OnResume();

			// ViewModel should reload session state data, if the app has been closed.
			if (Session.CurrentHerdAuditDataCache == null || 
				(ViewModel.IsGroupSelected && Session.CurrentHerdAuditSelectedGroupDataCache == null))
			{
				ViewModel.ReloadDataCacheFromSession(Session.CurrentHerd?.AnimalGroupBPNumber);
			}

			// Subscribing here and unsubscribing in OnPause keeps exactly one handler attached per
			// resume.
			ViewModel.AnimalsChanged += ViewModel_AnimalsChanged;
			
			_addAnimalButtonLayout.Enabled = !ViewModel.EmptyFields;

			// The scope bar keeps its text only on the first resume after a lookup screen. The
			// flag is reset straight away, so later resumes clear the bar again.
			if (!ViewModel.HasComeFromLookup)
			{
				this.ResetScopeBarToEmpty();
			}

			ViewModel.HasComeFromLookup = false;

			// this is asynchronous to avoid blocking the UI thread on a long loop
			System.Threading.ThreadPool.QueueUserWorkItem(w => 
			{
				ViewModel.LoadAnimals();
				this.SafeRunOnUiThread(() => 
				{
					this.UpdateActionButtons();
				});
			});
			
			this.FindViewById<TextView>(Resource.Id.HerdAuditName).Text = this.ViewModel.HerdAuditName;
			this.FindViewById<TextView>(Resource.Id.AnimalCountForHerdAudit).Text = ViewModel.HerdAuditAnimalCount;
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			// Once animals have been added to a selected group, Back returns to the name screen.
			// ClearTop removes the activities above it from the history.
			if (!IsEdit && ViewModel.IsGroupSelected && ViewModel.IsAnimalAdded)
			{
				// go back to the name screen and clear history
				var intent = new Intent(this, typeof(HerdAuditNameActivity));
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
			Finish();
		}

		protected override void OnPause()
		{
			ViewModel.AnimalsChanged -= ViewModel_AnimalsChanged;
			base.OnPause();
		}

		private void ViewModel_AnimalsChanged(object sender, EventArgs e)
		{
			BindAnimals();
		}

		protected virtual void SetUpAnimalAdapter()
		{
			this.HerdAuditAnimals.Adapter = 
				this._animalsAdapter = new HerdAuditDeletableAnimalsListAdapter(this, () => ViewModel.Animals);

			_animalsAdapter.CommandInvoked += 
				(sender, e) =>
				{
					// Only the remove command is handled; any other adapter command is ignored.
					var h = _animalsAdapter as HerdAuditDeletableAnimalsListAdapter;
					if (e.Command == h.RemoveCommand)
					{
						LaunchRemoveAnimalDialog(e.Item);
					}
				};
			
			HerdAuditAnimals.ScrollStateChanged += (o, e) =>
			{
				HideKeyboard(this.CurrentFocus, HideSoftInputFlags.None);
			};
		}

		protected override void CowIdentifierChanged(object sender, EventArgs e)
		{
			base.CowIdentifierChanged(sender, e);
			UpdateActionButtons();
		}

		private void LaunchRemoveAnimalDialog(HerdAuditAnimalModel item)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();

			this.DialogShownIsNotAutoDismissable = true;
			this.CurrentDialog = DialogContentHelper.Build(
				ViewModel.RemoveAnimalDialog(item), 
				this, 
				(s, e) => { ViewModel.RemoveAnimal(item); },
				onDismiss: () =>
				{
					this.EnableInteraction();
					this.DialogShownIsNotAutoDismissable = false;
				});
			this.CurrentDialog.Show();
		}

		private void UpdateActionButtons()
		{
			_addAnimalButtonLayout.Enabled = !ViewModel.EmptyFields;
		}

		private void ResetScopeBarToEmpty()
		{
			// The text-changed handler is suppressed while the scope bar is emptied in code, so
			// clearing the bar does not trigger a lookup.
			preventTextChangedTrigger = true;
			ViewModel.EmptyScopeBar();
			preventTextChangedTrigger = false;
			UpdateScopeView(true);
			SetUIState();
			UpdateActionButtons();
		}

		private void BindAnimals()
		{
			SafeRunOnUiThread(() =>
			{
				// Binding is skipped until the view model reports that the animals have loaded, so
				// the adapter never shows a partial list.
				if (ViewModel.HasLoadedAnimals)
				{
					_animalsAdapter.SetData();
					this.FindViewById<TextView>(Resource.Id.AnimalCountForHerdAudit).Text = ViewModel.HerdAuditAnimalCount;
				}
			});
		}

		protected override List<FindCowResult> PrioritisedErrorResults
		{
			get
			{
				// The errors this screen handles, in priority order. When a lookup reports
				// several, this order decides which one is acted on.
				return new List<FindCowResult>
				{
					FindCowResult.SINo,
					FindCowResult.NotFound,
					FindCowResult.NotInThisList,
					FindCowResult.InHoldingPen,
					FindCowResult.DuplicateEvent
				};
			}
		}

		protected override void FindAnimal(bool shouldNext = true)
		{
			// The scope is captured before the lookup runs; it later decides which duplicate
			// dialog to show.
			var lastUsedScope = ViewModel.LastUsedScope;
			var findResult = ViewModel.GetFindAnimalResult();
			var errorResult = GetPrimaryErrorResult(findResult);

			if (errorResult == null)
			{
				ViewModel.SetCurrentAnimal();

				// A found animal goes to one of two screens, depending on whether it belongs to
				// the audited group.
				if (ViewModel.IsAnimalInGroup())
				{
					StartActivity(new Intent(this, typeof(HerdAuditIDFoundActivity)));
					return;
				}
				StartActivity(new Intent(this, typeof(HerdAuditNotInGroupActivity)));
			}
			else
			{
				if (errorResult == FindCowResult.NotFound)
				{
					ViewModel.SetCurrentAnimal();
					StartActivity(new Intent(this, typeof(HerdAuditIDNotFoundActivity)));
				}
				else if (errorResult == FindCowResult.InHoldingPen)
				{
					DialogShownIsNotAutoDismissable = !IsDialogDismissable(errorResult.Value);

					// The dialog is captured so its dismiss handler clears the non-dismissable
					// flag only if it is still the current FindAnimalDialog. If a newer dialog has
					// replaced it, that dialog's flag is left alone.
					AlertDialog thisDialog = null;
					FindAnimalDialog = DialogContentHelper.Build(
						ViewModel.DialogFor(errorResult.Value), 
						this, 
						null, 
						null, 
						() =>
						{
							EnableInteraction();
							if (thisDialog == FindAnimalDialog)
							{
								DialogShownIsNotAutoDismissable = false;
							}
						});
					thisDialog = FindAnimalDialog;
					FindAnimalDialog.Show();
				}
				else if (errorResult == FindCowResult.DuplicateEvent)
				{
					// For an EID duplicate the dialog is only informational. For a typed
					// duplicate, confirming continues to the not-found screen with the current
					// animal set.
					if (lastUsedScope == LookupScope.Eid)
					{
						CurrentDialog = DialogContentHelper.Build(
							ViewModel.NotFoundEIdDuplicateAnimalDialog, 
							this, 
							(s, e) => { }, 
							onDismiss: () =>
							{
								EnableInteraction();
								DialogShownIsNotAutoDismissable = false;
							});
						CurrentDialog.Show();
					}
					else
					{
						CurrentDialog = DialogContentHelper.Build(
							ViewModel.NotFoundDuplicateAnimalDialog, 
							this, 
							(s, e) =>
							{
								ViewModel.SetCurrentAnimal();
								StartActivity(new Intent(this, typeof(HerdAuditIDNotFoundActivity)));
							}, 
							onDismiss: () =>
							{
								EnableInteraction();
								DialogShownIsNotAutoDismissable = false;
							});
						CurrentDialog.Show();
					}
				}
				else
				{
					// Every remaining error uses its standard dialog from DialogFor, with the same
					// stale-dialog check on dismiss.
					DialogShownIsNotAutoDismissable = !IsDialogDismissable(errorResult.Value);

					AlertDialog thisDialog = null;
					FindAnimalDialog = DialogContentHelper.Build(
						ViewModel.DialogFor(errorResult.Value), 
						this, 
						null, 
						null, 
						() => 
						{ 
							EnableInteraction(); 
							if (thisDialog == FindAnimalDialog)
							{
								DialogShownIsNotAutoDismissable = false;
							}
						});
					thisDialog = FindAnimalDialog;
					FindAnimalDialog.Show();
				}
			}
		}
	}
}
