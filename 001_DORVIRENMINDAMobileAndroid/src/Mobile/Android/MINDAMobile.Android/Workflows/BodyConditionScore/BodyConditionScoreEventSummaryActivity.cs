/*
 * Summarises a body condition score batch: its date, average score, animal count, and a breakdown
 * row for each score. On resume it saves the batch, rebuilds the breakdown and rebinds the text.
 * For unsent or holding pen edits, it checks dirtiness on a worker thread and relabels Back. Done,
 * Delete and Back branch on the holding pen, unsent and herd audit flags to update, complete,
 * delete or cancel, then exit to the herd audit or home. Date, count and average rows start the
 * matching edit screens with an IsEdit extra.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity (Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class BodyConditionScoreEventSummaryActivity : WorkflowStepBaseActivity, IEventSummaryActivity
	{
		public BodyConditionScoreEventSummaryViewModel ViewModel {get; set;}

		protected override string ScreenTitle { get { return ViewModel.Title; } }
		protected override bool ShowAnimalHeader { get { return false; } }

        public Button AddAnotherButton { get; private set; }
		public Button DeleteButton { get; private set; }

        /// <summary>
        /// Builds a new dialog on each read. Accepting cancels the unsent edit and closes the
        /// screen; dismissing re-enables interaction.
        /// </summary>
        public AlertDialog CancelEditConfirmation =>
            DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this, delegate { ViewModel.CancelUnsentEdit(); Finish(); }, null, EnableInteraction);

        /// <summary>
        /// Deletes the unsent copy or the event, depending on IsEditingUnsent, and then returns to
        /// the herd audit or home.
        /// </summary>
        public AlertDialog DeleteConfirmation => 
            DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this,
                delegate
                {
                    if (IsEditingUnsent)
                        ViewModel.DeleteUnsentEvent();
                    else
                        ViewModel.DeleteEvent();
                    
                    if (ViewModel.IsEventFromHerdAudit)
                        ClearToHerdAudit();
                    else
                        ClearToHome();
                },
                null, EnableInteraction);
        
        public BodyConditionScoreEventSummaryActivity() : base (Resource.Layout.BodyConditionScoreEVentSummaryLayout)
        {
        }

        protected override void OnResume ()
		{
			base.OnResume ();
			// Saved before LoadBreakdownList reloads summary data from the session.
			Session.CurrentEventBatch.SaveBatch (IsEditingHoldingPenEvent);
			LoadBreakdownList ();
			BindText ();

            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a thread-pool thread, and the Back label is updated back
                // on the UI thread, since Android views may only be touched there.
                System.Threading.ThreadPool.QueueUserWorkItem(w =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();
                    SafeRunOnUiThread(() =>
                    {
                        Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
                    });
                });
            }
		}

		protected override void Initialise ()
		{
            ForceShowDiscard = true;
            Next.Visibility = ViewStates.Gone;

            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;

			FindViewById (Resource.Id.EventDateRow).Click += EventDate_Click;
			FindViewById (Resource.Id.CountRow).Click += Count_Click;
			AddAnotherButton = FindViewById<Button>(Resource.Id.AddRemoveNitrateButton);
			DeleteButton = FindViewById<Button>(Resource.Id.DeleteBCSEvent);

			// For holding pen edits, Add and Delete are made Invisible (still taking space), the
			// count row shows its arrow, and the average row opens the score editor.
			if (IsEditingHoldingPenEvent)
			{
				AddAnotherButton.Visibility = ViewStates.Invisible;
				DeleteButton.Visibility = ViewStates.Invisible;
				FindViewById (Resource.Id.CountRowArrow).Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.AverageBCSRow).Click += BodyConditionScoreEdit_Click;


			}
			else
			{
				// Herd audit events hide Add Another entirely with Gone, so the button takes no
				// space.
				if (ViewModel.IsEventFromHerdAudit)
				{
					AddAnotherButton.Visibility = ViewStates.Gone;
				}
				else
				{
					AddAnotherButton.Click += GoBackToAnimalScreen;
					AddAnotherButton.Text = ViewModel.AddAnotherLabel;
				}
				
				FindViewById (Resource.Id.CountRowArrow).Visibility = ViewStates.Invisible;
				DeleteButton.Click += delegate
				{
					DisableInteraction ();
					DeleteConfirmation.Show ();
				};
				DeleteButton.Text = ViewModel.DeleteLabel;
			}

			LoadBreakdownList ();

		}

		void BodyConditionScoreEdit_Click (object sender, EventArgs e)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction ();
			ViewModel.TrackSummaryEdit (ViewModel.BCSAverageText);

			var intent = new Intent (this, typeof (BodyConditionScoreEnterScoreActivity));
			StartActivity (intent);
		}

		void LoadBreakdownList()
		{
			var layout = FindViewById<LinearLayout> (Resource.Id.BCSBreakdown);
			// Existing rows are removed first, so repeated calls on resume do not duplicate the
			// breakdown.
			layout.RemoveViews (0, layout.ChildCount);

			ViewModel.ReloadSummaryDataFromSession ();

			foreach (var item in ViewModel.AggregateList)
			{
				var view = LayoutInflater.Inflate (Resource.Layout.BCSBreakdownHistoryRow, null);

				// A count above one is plural, as in "3 animals"; a count of 1 gives "1 animal".
				var word = item.AnimalCount > 1 ? "animals" : "animal";
				view.FindViewById <TextView>(Resource.Id.NumberOfAnimals).Text = $"{item.AnimalCount} {word}";

				view.FindViewById <TextView>(Resource.Id.BCSScore).Text = item.BodyConditionScore.Description();
				// The fraction is scaled and rounded to whole digits, for example 0.6667 becomes
				// "67".
				var percent = (item.PercentageOfAnimalsForBCS * 100).ToString("F0");

				view.FindViewById <TextView>(Resource.Id.Percentage).Text = percent + "%";

                // Rows open the filtered breakdown only outside holding pen edits and when the
                // BreakdownDetails feature is on; otherwise the arrow is hidden.
                if (!IsEditingHoldingPenEvent && FeatureManager.IsOtherFeatureEnabled(OtherFeature.BreakdownDetails))
				{
					view.FindViewById (Resource.Id.Row).Click += (s, e) =>
					{
						ShowBreakdownDetails (item.BodyConditionScore);
					};
				}
				else
				{
					view.FindViewById (Resource.Id.CountRowArrow).Visibility = ViewStates.Gone;
				}

				layout.AddView(view);
			}
		}

		/// <summary>
		/// A null filterScore opens the breakdown with no filter extra. Otherwise the score is
		/// passed as its int value under "BreakdownFilter".
		/// </summary>
		protected void ShowBreakdownDetails(Score? filterScore)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();
			ViewModel.TrackAnimalBreakdownView (filterScore?.Description());
		
			var intent = new Intent (this, typeof(BodyConditionScoreBreakdownActivity));

			if (filterScore.HasValue)
			{
				intent.PutExtra("BreakdownFilter", (int)(filterScore.Value));
			}

			StartActivity (intent);
		}

		/// <summary>
		/// IsEdit is always true here. IsEditingUnsent is passed only outside holding pen edits,
		/// and the warning message only for unsent edits.
		/// </summary>
		protected virtual void EventDate_Click(object sender, EventArgs args)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction ();

			ViewModel.TrackSummaryEdit (ViewModel.DateLabel);

			var intent = new Intent (this, typeof (BodyConditionScoreEventDateActivity));

			intent.PutExtra ("IsEdit", true);
		    if(!IsEditingHoldingPenEvent)
                intent.PutExtra("IsEditingUnsent", IsEditingUnsent);

            if (IsEditingUnsent)
                intent.PutExtra("ExtraWarningMessage", ViewModel.DateWarningMessage);
            
            StartActivity (intent);
		}

		/// <summary>
		/// Holding pen edits open the single-animal editor; otherwise this is the same as Add
		/// Another.
		/// </summary>
		protected virtual void Count_Click(object sender, EventArgs args)
		{
			if (IsEditingHoldingPenEvent)
			{
				StartEdit (typeof (HoldingPenEditSingleAnimalActivity), ViewModel.AnimalLabel);
			}
			else
			{
				GoBackToAnimalScreen (sender, args);
			}
		}

		/// <summary>
		/// Shared launcher that ignores taps while locked, records the edit for tracking, and opens
		/// the given screen in edit mode.
		/// </summary>
		private void StartEdit (Type editActivityType, string analyticsLabel)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction();
			ViewModel.TrackSummaryEdit (analyticsLabel);

			var intent = new Intent (this, editActivityType);
			intent.PutExtra ("IsEdit", true);
			StartActivity (intent);
		}

		private void BindText()
		{
			FindViewById<TextView> (Resource.Id.DateText).Text = ViewModel.DateDisplay;
			FindViewById <TextView>(Resource.Id.AverageBCSLabel).Text = ViewModel.BCSAverageText;
			FindViewById<TextView> (Resource.Id.AverageBCSValue).Text = ViewModel.AverageDisplay;
			FindViewById<TextView> (Resource.Id.Count).Text = ViewModel.CountDisplay;
			FindViewById<TextView> (Resource.Id.CountLabel).Text = ViewModel.CountLabel;
		}

		/// <summary>
		/// A holding pen edit is updated and exits at once. The return skips completion and the
		/// herd audit branch.
		/// </summary>
		void DoneButton_Click (object sender, EventArgs e)
		{
			DisableInteraction ();

			if (IsEditingHoldingPenEvent)
			{
				ViewModel.UpdateHoldingPenEvent ();
				ExitEventFlowFromSummary ();
				return;
			}

			if (IsEditingUnsent)
				ViewModel.UpdateUnsentEvent ();
			else
				ViewModel.CompleteEvent ();

			if (ViewModel.IsEventFromHerdAudit)
			{
				ClearToHerdAudit ();
			}
			else
			{
				SafeRunOnUiThread (() => ClearToHome ());
			}
		}

		/// <summary>
		/// An unsent edit asks for confirmation only when dirty; a clean one is cancelled and
		/// closed directly. A dirty holding pen edit confirms before exiting; anything else exits
		/// at once.
		/// </summary>
		protected override void BackButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();

            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() =>
                    {
                        CancelEditConfirmation.Show();
                    });
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    Finish();
                }
            }
            else if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
			{
				DialogContentHelper
					.Build(ViewModel.CancelEditConfirmationDialog, this, (s, evt) => ExitEventFlowFromSummary(), null,
					()=>
					{
						EnableInteraction();
					}).Show();
			}
			else
            {
				ExitEventFlowFromSummary();
            }
		}

		/// <summary>
		/// An unsent edit reopens the choose-animal screen in edit mode. Otherwise Finish closes
		/// the summary, which the choose-animal screen starts in the normal flow.
		/// </summary>
		void GoBackToAnimalScreen (object sender, EventArgs e)
		{
			if (!InteractionEnabled)
			{
				return;
			}

			DisableInteraction ();

			if (IsEditingUnsent)
			{			
				ViewModel.TrackSummaryEdit (ViewModel.AnimalLabel);

				var intent = new Intent (this, typeof(BodyConditionScoreChooseAnimalActivity));
				intent.PutExtra ("IsEdit", true);
				intent.PutExtra ("IsEditingUnsent", IsEditingUnsent);
				StartActivity (intent);
			}
			else
			{
				Finish ();
			}
		}

        /// <summary>
        /// Both buttons are looked up in Initialise, so this override and DisableInteraction depend
        /// on Initialise having run first.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            AddAnotherButton.Enabled = true;
            DeleteButton.Enabled = true;
        }

		protected override void DisableInteraction()
		{
			base.DisableInteraction();
			AddAnotherButton.Enabled = false;
			DeleteButton.Enabled = false;
		}
	}
}
