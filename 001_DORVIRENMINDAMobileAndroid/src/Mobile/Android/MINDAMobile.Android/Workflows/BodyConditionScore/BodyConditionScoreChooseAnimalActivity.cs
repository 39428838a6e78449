/*
 * Lets the user pick animals one at a time for a body condition score batch, and opens the
 * score-entry screen after each pick. It also lists recently scored events, and any of them can be
 * removed after a confirmation dialog. NotBCS and NotPregChecked find results bring up a dialog
 * whose accept action still saves the animal. Other find errors bring up a dialog with no accept
 * action. UpdateBatchList refreshes the list, the empty-state panels and the session count, and
 * runs on setup, on resume and after each removal. Finishing either closes the screen when an
 * unsent event is being edited or opens the event summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Newtonsoft.Json;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity (Label = "Animal", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class BodyConditionScoreChooseAnimalActivity : BatchChooseSingleAnimalActivity
	{
		/// <summary>
		/// Read lazily by the adapter's delegate and by UpdateBatchList, so it must be set before
		/// Initialise runs.
		/// </summary>
		public BodyConditionScoreBatchViewModel BatchViewModel { get; set;}
		protected override string DoneText { get { return "Done scoring"; } }
		public override string LookupTrackingLabel { get { return "Body Condition Score cow"; } }
		protected override string TAG => $"{MobileAppConstants.TAG} {nameof(BodyConditionScoreChooseAnimalActivity)}";
		protected override Tab ApsTab => Tab.Weight;
		BodyConditionScoreBatchAdapter _eventBatchAdapter;
		ListView RecentBCSListView => FindViewById<ListView>(Resource.Id.RecentBSCEventsList);
		public BodyConditionScoreChooseAnimalActivity() : base(Resource.Layout.BodyConditionScoreChooseAnimalLayout) { }

		protected override void Initialise()
		{
			// Set ahead of base.Initialise, so any base setup that reads it already sees true.
			ForceShowDiscard = true;
			base.Initialise();

			// The adapter gets a delegate rather than the list itself, so each SetData call reads
			// the current RecentBCSEvents.
			_eventBatchAdapter = new BodyConditionScoreBatchAdapter(this, () => BatchViewModel.RecentBCSEvents);
			RecentBCSListView.Adapter = _eventBatchAdapter;
			
			// Only the remove command is handled, and it is ignored while interaction is disabled,
			// so a second tap cannot stack a second dialog.
			_eventBatchAdapter.CommandInvoked += (sender, e) =>
			{
				if (e.Command != _eventBatchAdapter.RemoveCommand)
				{
					return;
				}

				if (!InteractionEnabled)
				{
					return;
				}

				DisableInteraction();

				// Captured so the dismiss callback clears DialogShownIsNotAutoDismissable only if
				// FindAnimalDialog has not since been replaced by a newer dialog.
				AlertDialog thisDialog = null;
				// Accepting removes the event by its EventId and refreshes the list, the panels
				// and the count.
				FindAnimalDialog = DialogContentHelper.Build(ViewModel.DeleteBatchItem, this, (s, be) =>
				{
					BatchViewModel.RemoveBodyConditionScore(e.Item.EventId);
					UpdateBatchList();
				}, null
				, () =>
				{
					EnableInteraction();
					if (thisDialog == FindAnimalDialog)
					{
						DialogShownIsNotAutoDismissable = false;
					}
				});
				
				thisDialog = FindAnimalDialog;
				FindAnimalDialog.Show();
			};

			RecentBCSListView.ScrollStateChanged += (o, e) => { this.HideKeyboard(this.CurrentFocus); };

			UpdateBatchList();
		}

		/// <summary>
		/// The adapter refresh is posted through SafeRunOnUiThread, while the visibility and label
		/// updates below run on the calling thread.
		/// </summary>
		public void UpdateBatchList()
		{
			SafeRunOnUiThread(() =>
			{
				_eventBatchAdapter.SetData();

			});

			// Exactly one of the two panels is shown, chosen by HasEventsInBatch.
			FindViewById(Resource.Id.HasNoRecentBCSEvents).Visibility = HasEventsInBatch ? ViewStates.Gone : ViewStates.Visible;
			FindViewById(Resource.Id.HasRecentBCSEvents).Visibility = HasEventsInBatch ? ViewStates.Visible : ViewStates.Gone;
			FindViewById<TextView>(Resource.Id.cowsScoredInSession).Text = BatchViewModel.GetScoredThisSessionLabel(IsEditingUnsent);
			EnableOrDisableLookupAndNext();
		}

		protected override void OnResume()
		{
			base.OnResume();
			UpdateBatchList();
		}

		/// <summary>
		/// The two body-condition-specific results are appended after the base list's entries.
		/// </summary>
		protected override List<FindCowResult> PrioritisedErrorResults => 
					base.PrioritisedErrorResults.Concat(new List<FindCowResult>()
						{ FindCowResult.NotPregChecked, FindCowResult.NotBCS}).ToList();

		protected override void FindAnimal(bool shouldNext = true)
		{
			var findResult = ((FindAnAnimalViewModel)ViewModel).GetFindAnimalResult();
			var primaryErrorResult = GetPrimaryErrorResult(findResult);
			if (primaryErrorResult != null)
			{
				// Set before the dialog is built, so the dismiss callback can later reset it.
				DialogShownIsNotAutoDismissable = !IsDialogDismissable(primaryErrorResult.Value);

				// These two results can be overridden: accepting saves the animal anyway and, when
				// shouldNext is true, moves on to scoring.
				if (primaryErrorResult == FindCowResult.NotBCS || primaryErrorResult == FindCowResult.NotPregChecked)
				{
					AlertDialog thisDialog = null;
					FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(primaryErrorResult.Value), this, (s, e) =>
					{
						SaveAnimalToEvent();
						if (shouldNext)
							GoToNextScreen();
					}, null
					, () =>
					{
						EnableInteraction();
						if (thisDialog == FindAnimalDialog)
						{
							DialogShownIsNotAutoDismissable = false;
						}
					});
					
					thisDialog = FindAnimalDialog;
				}
				else
				{
					// Any other error gets no accept handler, so the animal is not saved.
					AlertDialog thisDialog = null;
					FindAnimalDialog = DialogContentHelper.Build(ViewModel.DialogFor(primaryErrorResult.Value), this, null, null
					, () =>
					{
						EnableInteraction();
						if (thisDialog == FindAnimalDialog)
						{
							DialogShownIsNotAutoDismissable = false;
						}
					});					
					
					thisDialog = FindAnimalDialog;
				}
				FindAnimalDialog.Show();
			}
			else
			{
				// With no error, the animal is saved straight away.
				SaveAnimalToEvent();
			
				if (shouldNext)
					GoToNextScreen();
			}
		}

		/// <summary>
		/// When CanFinish is true, associated animals are cleared before leaving. An unsent edit
		/// just closes; otherwise the summary opens. If CanFinish is false, base handling applies.
		/// </summary>
		protected override void NextButton_Click (object sender, EventArgs e)
		{
			DisableInteraction ();

			if(CanFinish)
			{
				BatchViewModel.ClearAssociatedAnimals();
							

				if(IsEditingUnsent)
					Finish();
				else
				{
					var intent = new Intent (this, typeof(BodyConditionScoreEventSummaryActivity));
					StartActivity (intent);
				}
			}
			else
				base.NextButton_Click (sender, e);

		}

		/// <summary>
		/// Base navigation runs first, and then the score-entry screen is started.
		/// </summary>
		protected override void GoToNextScreen ()
		{
			base.GoToNextScreen ();
			var intent = new Intent (this, typeof(BodyConditionScoreEnterScoreActivity));
			StartActivity (intent);
		}

	}
}
