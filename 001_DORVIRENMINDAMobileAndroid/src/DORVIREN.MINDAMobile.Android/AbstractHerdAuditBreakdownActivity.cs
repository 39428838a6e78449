/*
 * Base class for herd-audit breakdown screens that show a list of audit animals and let the user
 * finish, look up an animal, or create a working group. Initialise wires the view-model events:
 * AnimalsLoaded runs the subclass's LoadBreakdownList, and the create-group path runs
 * CreateFinalValidatedGroupName on a pool thread. Its FinalGroupNameValidated event then shows a
 * confirmation dialog that calls CreateGroup, and CreatedGroup shows a toast. The list scroll
 * position is saved as a model item in ListScrollItem and restored on resume by looking that item
 * up again. Finish always clears the breakdown session items before closing.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	public abstract class AbstractHerdAuditBreakdownActivity : WorkflowStepBaseActivity
	{
		/// <summary>
		/// Holds the animal at the top of the visible list when the position is saved, and is set
		/// back to null only after it has been restored.
		/// </summary>
		protected HerdAuditAnimalModel ListScrollItem;
		protected AbstractHerdAuditBreakdownListAdapter _herdAuditBreakdownListAdapter;
		protected AlertDialog CurrentDialog;

		protected abstract void LoadBreakdownList();
		protected abstract void HerdAuditAnimal_Clicked(HerdAuditAnimalModel item);

		protected override bool ShowAnimalHeader
		{
			get { return false; }
		}

		public HerdAuditBreakdownViewModel ViewModel { get; set; }

		protected ListView HerdAuditBreakdownList
		{
			get { return this.FindViewById<ListView>(Resource.Id.HerdAuditBreakdownList); }
		}

		protected View _noAnimalsLayout
		{
			get { return FindViewById(Resource.Id.NoAnimalsLayout); }
		}

		protected View _breakdownListLayout
		{
			get { return FindViewById(Resource.Id.BreakdownListLayout); }
		}

		protected Button _createGroupButton
		{
			get { return FindViewById<Button>(Resource.Id.CreateWorkingGroupButton); }
		}

		public bool ShouldClearHistoryOnResume { get; set; }

		protected override string ScreenTitle
		{
			get{ return ViewModel.Title;}
		}

		public AbstractHerdAuditBreakdownActivity(int layout) : base(layout)
		{
		}

		protected override void Initialise()
		{
			// The Next button is relabelled "Done" and used to finish the screen, so the separate
			// Done button is hidden.
			this.Next.Visibility = ViewStates.Visible;
			this.Done.Visibility = ViewStates.Gone;

			ViewModel.AnimalsLoaded += LoadBreakdownList;
			ViewModel.CreatedGroup += this.ShowCreatedGroupToast;
			ViewModel.FinalGroupNameValidated += this.ShowCreateGroupDialog;

			this.Next.Text = "Done";
			this.Next.Click += Next_Click;

			this._createGroupButton.Click += this.CreateGroupButton_Click;
		}

		private void ShowCreatedGroupToast()
		{
			Toast.MakeText(this, ViewModel.ToastText, ToastLength.Long).Show();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Summary data is reloaded from the session before binding, so that changes made in
			// screens launched from here show up when the user returns.
			ViewModel.ReloadSummaryDataFromSession();
			BindText();
			ScrollToSelectedRow();
		}

		protected void LookupAnimal(HerdAuditAnimalModel item)
		{
			//prevent rapid multi-button clicking
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();
			ShouldClearHistoryOnResume = false;
			Intent intent = new Intent(this, typeof(ViewAnimalActivity));
			// AnimalKey is read with .Value, so the item must carry a key or this line throws.
			intent.PutExtra(MobileAppConstants.ANIMAL_KEY, item.AnimalKey.Value.ToString());
			intent.PutExtra(MobileAppConstants.TAB_INDEX, (int)this.ApsTab);

			TroubleshootingSupportService.Instance.RecordEvent(
				EventCategory.HerdAudit, "Lookup animal row", null, null, null);
			StartActivity(intent);
		}

		protected virtual void BindText()
		{
			this.FindViewById<TextView>(Resource.Id.HerdAuditBreakdownAnimalsBreedCDHerdNo).Text = ViewModel.NameDisplay;
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			// prevent rapid multi-button clicking
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();
			this.Finish();
		}

		public override void Finish()
		{
			// Every exit path (Back, Next, returning to the summary) goes through Finish, so the
			// breakdown session items are cleared before the activity closes.
			ViewModel.ClearBreakdownSessionItems();
			base.Finish();
		}

		protected virtual void GoBackToBreakdownSummaryScreen(object sender, EventArgs e)
		{
			//prevent rapid multi-button clicking
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();

			// When editing an unsent event, the screen reopens the summary in edit mode instead of
			// closing.
			if (this.IsEditingUnsent)
			{
				Intent intent = new Intent(this, typeof(HerdAuditSummaryActivity));
				intent.PutExtra("IsEdit", true);
				StartActivity(intent);
			}
			else
			{
				this.Finish();
			}
		}

		protected int GetTopViewAdapterPosition()
		{
			// GetChildAt(0) is the first visible row, so this returns its adapter index; for
			// example, after scrolling past 12 rows it returns 12, not 0.
			return _herdAuditBreakdownListAdapter.GetPositionForView(HerdAuditBreakdownList.GetChildAt(0));
		}

		protected void GetListScrollPosition()
		{
			// With an empty list there is no child view to measure, so the saved position is left
			// unchanged.
			if (_herdAuditBreakdownListAdapter.Count > 0)
			{
				ListScrollItem = ViewModel.GetListScrollPosition(GetTopViewAdapterPosition());
			}
		}

		protected void ScrollToSelectedRow()
		{
			if (ListScrollItem != null)
			{
				int position = ViewModel.GetPositionOf(ListScrollItem);
				// -1 means the saved animal is no longer in the list, and ListScrollItem is kept
				// so a later resume can try again.
				if (position != -1)
				{
					HerdAuditBreakdownList.SetSelection(position);
					ListScrollItem = null;
				}
			}
		}

		private void CreateGroupButton_Click(object sender, EventArgs evt)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();

			// Validation runs on a pool thread, and its result comes back through
			// FinalGroupNameValidated. That is why ShowCreateGroupDialog marshals its work to the
			// UI thread.
			System.Threading.ThreadPool.QueueUserWorkItem(w =>
			{
				ViewModel.CreateFinalValidatedGroupName();
			});
		}

		private void ShowCreateGroupDialog()
		{
			SafeRunOnUiThread(() =>
			{
				// onDismiss re-enables the interaction that CreateGroupButton_Click disabled.
				CurrentDialog = DialogContentHelper.Build(
					this.ViewModel.CreateGroupConfirmationDialog,
					this,
					(s, e) => this.ViewModel.CreateGroup(),
					onDismiss: this.EnableInteraction);

				// The dialog cannot be cancelled, so the user must press a button, and dismissing
				// it is what re-enables interaction.
				CurrentDialog.SetCancelable(false);
				CurrentDialog.SetCanceledOnTouchOutside(false);
				CurrentDialog.Show();
			});
		}


		private void Next_Click(object sender, EventArgs e)
		{
			this.Finish();
		}

	}
}
