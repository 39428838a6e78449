/*
 * Backs the screen for an audited animal whose ID was found. Initialise takes the current animal
 * from the session, and in edit mode it snapshots the note and state so that HasChanges and
 * SaveEditedAnimal can compare against them. HerdAuditMatchAnimal or HerdAuditMismatchAnimal
 * stamps the new state and the modifier details, then saves. A new animal is queued for the data
 * store and put at the front of the session's audit list. An edited one replaces its entries by Id
 * in the session lists. Initialise must run first, because every other member reads
 * CurrentHerdAuditAnimal.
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
	public class HerdAuditIDFoundViewModel
	{
		private DataContext _dataContext;
		private ApplicationSettings _settings;
		/// <summary>
		/// Chooses between the add path and the update path in SaveFoundAnimalWithState, and only
		/// Initialise sets it.
		/// </summary>
		private bool _isEditing = false;

		/// <summary>
		/// The session is resolved from IoC on each access rather than held in a field.
		/// </summary>
		ApplicationSession _session => IoC.Get<ApplicationSession>();

		public bool CanNext => true;
		public string BackButtonText => HasChanges ? "Discard" : "Back";
		public HerdAuditAnimalModel CurrentHerdAuditAnimal { get; private set; }
		/// <summary>
		/// Falls back to AhbId when BirthId is null or empty.
		/// </summary>
		public string BirthIdLabel => string.IsNullOrEmpty(CurrentHerdAuditAnimal.BirthId) ? CurrentHerdAuditAnimal.AhbId : CurrentHerdAuditAnimal.BirthId;
		public string EIDLabel => CurrentHerdAuditAnimal.EId;
		public int MAX_NOTE_LENGTH => 1000;

		public string Title => "ID found";

		/// <summary>
		/// NoteCopy is assigned only in edit mode, so an instance initialised just for adding
		/// reports no changes. For example, with a snapshot of "" and a note edited to "x", this
		/// returns true, but a null note gives false.
		/// </summary>
		public bool HasChanges => NoteCopy != null && CurrentHerdAuditAnimal.HerdAuditNote != null && NoteCopy != CurrentHerdAuditAnimal.HerdAuditNote;

		public string NoteCopy { get; private set; }

		public HerdAuditAnimalState StateCopy { get; private set; }

		public HerdAuditIDFoundViewModel(DataContext dataContext, ApplicationSettings settings)
		{
			_dataContext = dataContext;
			_settings = settings;
		}

		public void Initialise(bool isEdit = false)
		{
			CurrentHerdAuditAnimal = _session.CurrentHerdAuditAnimal;

			if (isEdit)
			{
				// A null note is stored as an empty string so that HasChanges has a non-null
				// snapshot to compare with.
				NoteCopy = string.IsNullOrEmpty(CurrentHerdAuditAnimal.HerdAuditNote) ? string.Empty : CurrentHerdAuditAnimal.HerdAuditNote;
				// SaveEditedAnimal compares against this snapshot to decide whether to drop the
				// animal from the breakdown list.
				StateCopy = CurrentHerdAuditAnimal.HerdAuditAnimalState;
			}

			_isEditing = isEdit;
		}

		public HerdAuditAnimalModel CurrentHerdAuditAnimalWithIdFound()
		{
			return CurrentHerdAuditAnimal;
		}

		public void HerdAuditMatchAnimal()
		{
			// One timestamp is taken so that the modified date and the state-change date are
			// identical.
			var now = DateTime.Now;

			CurrentHerdAuditAnimal.HerdAuditAnimalState = HerdAuditAnimalState.Matched;
			CurrentHerdAuditAnimal.LastModifiedDate = now;
			CurrentHerdAuditAnimal.LastModifiedByUserId = _settings.UserID;
			CurrentHerdAuditAnimal.LastHerdAuditStateChangedDate = now;
			CurrentHerdAuditAnimal.LastHerdAuditStateChangedByUserId = _settings.UserID;

			SaveFoundAnimalWithState(CurrentHerdAuditAnimal);
		}

		public void HerdAuditMismatchAnimal()
		{
			var now = DateTime.Now;

			CurrentHerdAuditAnimal.HerdAuditAnimalState = HerdAuditAnimalState.Mismatched;
			CurrentHerdAuditAnimal.LastModifiedDate = now;
			CurrentHerdAuditAnimal.LastModifiedByUserId = _settings.UserID;
			CurrentHerdAuditAnimal.LastHerdAuditStateChangedDate = now;
			CurrentHerdAuditAnimal.LastHerdAuditStateChangedByUserId = _settings.UserID;

			SaveFoundAnimalWithState(CurrentHerdAuditAnimal);
		}

		private void SaveFoundAnimalWithState(HerdAuditAnimalModel currentHerdAuditAnimal)
		{
			// The database write runs on a thread-pool thread and is not awaited, while the
			// session list is updated at once, with the newest animal at index 0.
			if (!_isEditing)
			{
				// Add the animal details to the herd audit table
				ThreadPool.QueueUserWorkItem(w => _dataContext.HerdAudits.AddAnimal(_session.CurrentHerd.AnimalGroupBPNumber, currentHerdAuditAnimal, _settings.UserID));

				_session.CurrentHerdAudit.Animals.Insert(0, currentHerdAuditAnimal);
			}
			else
			{
				SaveEditedAnimal();
			}
		}

		/// <summary>
		/// Requires the animal's Id to be present in both session lists, because FindIndex returns
		/// -1 when it is absent and the list indexer then throws.
		/// </summary>
		public void SaveEditedAnimal()
		{
			// Update the animal in the herd audit table, we have handled updates for membership elsewhere
			ThreadPool.QueueUserWorkItem(w => _dataContext.HerdAudits.UpdateHerdAuditAnimalState(CurrentHerdAuditAnimal, _settings.UserID));

			// Update the edited animal in the temp saved list of herd audit animals
			_session.CurrentHerdAudit.Animals[_session.CurrentHerdAudit.Animals.FindIndex(item => item.Id == CurrentHerdAuditAnimal.Id)] = CurrentHerdAuditAnimal;

			// If the state of the animal has been edited then we need to remove it from the breakdown animal list
			if (CurrentHerdAuditAnimal.HerdAuditAnimalState != StateCopy)
			{
				// A changed state drops every breakdown entry with this Id instead of replacing
				// it.
				_session.CurrentHerdAuditBreakdownAnimals.RemoveAll(x => x.Id == CurrentHerdAuditAnimal.Id);
			}
			// Otherwise just update the cached copy of the animal
			else
			{
				// An unchanged state replaces the first breakdown entry with a matching Id.
				_session.CurrentHerdAuditBreakdownAnimals[_session.CurrentHerdAuditBreakdownAnimals.FindIndex(item => item.Id == CurrentHerdAuditAnimal.Id)] = CurrentHerdAuditAnimal;
			}
		}

		/// <summary>
		/// Edits only the in-memory animal and leaves the state-change fields alone. Nothing is
		/// saved until a save method runs, but HasChanges reflects the new text straight away.
		/// </summary>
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

		public bool ShowAddEventButton()
		{
			// Shows the add-event button only when the current herd grants RecordPermission.
			return _session.CurrentHerd.RecordPermission;
		}

		/// <summary>
		/// Logs a troubleshooting event, then records the animal key and this screen as the
		/// previous section, so that the add-event flow knows which animal it is for and where it
		/// came from.
		/// </summary>
		public void PrepareForAddEventFromHerdAudit(HerdAuditAnimalModel currentAnimal)
		{
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Go to add event screen from id found", null);

			_session.AddEventAnimalKey = currentAnimal.AnimalKey;
			_settings.PreviousSection = MindaSection.HerdAudit;
			_settings.PreviousSectionElement = MindaSectionElement.HerdAuditIdFound;
		}
	}
}
