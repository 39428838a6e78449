/*
 * Backs the screen for an audited ID that was not found. Initialise takes the session's current
 * animal, marks it NotFound, and in edit mode snapshots its note for HasChanges. SaveNotFound
 * either queues an insert to the data store and prepends the animal to the session's audit list,
 * or, when editing, queues a state update and replaces the animal by Id in both the session audit
 * list and the breakdown list.
 */
using System;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HerdAuditIDNotFoundViewModel
	{

		private DataContext _dataContext;
		private ApplicationSettings _settings;
		private bool _isEditing = false;

		ApplicationSession _session => IoC.Get<ApplicationSession>();

		public bool CanNext => true;
		public string BackButtonText => HasChanges ? "Discard" : "Back";
		public HerdAuditAnimalModel CurrentHerdAuditAnimal { get; private set; }
		public string HerdAuditEnteredId => CurrentHerdAuditAnimal.HerdAuditEnteredId;
		public string NotesText => CurrentHerdAuditAnimal.HerdAuditNote;
		public int MAX_NOTE_LENGTH => 1000;
		public string Title => "ID not found";
		/// <summary>
		/// Gives false unless a note snapshot exists from edit mode and both values are non-null
		/// and differ.
		/// </summary>
		public bool HasChanges => NoteCopy != null && CurrentHerdAuditAnimal.HerdAuditNote != null && NoteCopy != CurrentHerdAuditAnimal.HerdAuditNote;
		public string NoteCopy { get; private set; }

		public HerdAuditIDNotFoundViewModel(DataContext dataContext, ApplicationSettings settings)
		{
			_dataContext = dataContext;
			_settings = settings;
		}

		public void Initialise(bool isEdit = false)
		{
			// The same object the session holds is reassigned and mutated, so any state change is
			// seen through the session too.
			CurrentHerdAuditAnimal = _session.CurrentHerdAuditAnimal;

			if (CurrentHerdAuditAnimal != null)
			{
				// The state becomes NotFound on every Initialise, before any save.
				CurrentHerdAuditAnimal.HerdAuditAnimalState = HerdAuditAnimalState.NotFound;
			}

			if (isEdit)
			{
				// A null note is snapshotted as an empty string so that HasChanges can compare
				// with it.
				NoteCopy = string.IsNullOrEmpty(CurrentHerdAuditAnimal.HerdAuditNote) ? string.Empty : CurrentHerdAuditAnimal.HerdAuditNote;
			}

			_isEditing = isEdit;
		}

		/// <summary>
		/// Unlike the ID-found screen, this keeps no state snapshot, so an edit always replaces the
		/// breakdown entry by Id rather than removing it.
		/// </summary>
		public void SaveNotFound()
		{
			// The insert is queued on the thread pool and not awaited, while the session list
			// takes the animal at index 0.
			if (!_isEditing)
			{
				// Add the animal details to the herd audit table
				ThreadPool.QueueUserWorkItem(w => _dataContext.HerdAudits.AddAnimal(_session.CurrentHerd.AnimalGroupBPNumber, CurrentHerdAuditAnimal, _settings.UserID));

				_session.CurrentHerdAudit.Animals.Insert(0, CurrentHerdAuditAnimal);
			}
			else
			{
				// Update the animal in the herd audit table, we have handled updates for membership elsewhere
				ThreadPool.QueueUserWorkItem(w => _dataContext.HerdAudits.UpdateHerdAuditAnimalState(CurrentHerdAuditAnimal, _settings.UserID));
				// Update the edited animal in the temp saved list of herd audit animals
				_session.CurrentHerdAudit.Animals[_session.CurrentHerdAudit.Animals.FindIndex(item => item.Id == CurrentHerdAuditAnimal.Id)] = CurrentHerdAuditAnimal;
				// Update the cached copy of the herd audit animal in the breakdown list
				_session.CurrentHerdAuditBreakdownAnimals[_session.CurrentHerdAuditBreakdownAnimals.FindIndex(ind => ind.Id == CurrentHerdAuditAnimal.Id)] = CurrentHerdAuditAnimal;
			}
		}

		public void UpdateNoteText(string text)
		{
			CurrentHerdAuditAnimal.HerdAuditNote = text;
			CurrentHerdAuditAnimal.LastModifiedDate = DateTime.Now;
			CurrentHerdAuditAnimal.LastModifiedByUserId = _settings.UserID;
		}

		public DialogContent BackDiscardConfirmationDialog => new DialogContent()
		{
			Title = "Discard changes",
			Message = "Are you sure you want to discard the changes you have made?",
			PositiveButtonText = "Discard",
			NegativeButtonText = "Cancel",
			Destructive = true
		};
	}
}
