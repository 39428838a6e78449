/*
 * Backs the screen for writing a new note on the current lookup animal or editing an existing one,
 * chosen in Initialise by whether the session holds an EditNoteId. Two snapshots are taken when
 * the note opens: NoteCopy, the state on opening, which decides whether anything changed and is
 * written back on discard, and LastSavedNote, the state at the last autosave, which stops repeat
 * saves of the same content. Text and category updates stamp the modifier and queue a debounced
 * SaveNote. SaveNoteForUpload or DiscardChanges ends the session. Initialise must run first,
 * because the update, save and discard methods dereference _animalNote and NoteCopy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class AddNoteViewModel
	{
		public int MAX_NOTE_LENGTH = 1000;
		protected readonly DataContext _dataContext;
		protected readonly ApplicationSettings _settings;

		/// <summary>
		/// Set only by a non-finishing save; DiscardChanges reads it to decide whether an autosaved
		/// new note must be deleted again, and it stays true once set.
		/// </summary>
		private bool _savedNote = false;
		/// <summary>
		/// True while an autosave runs; QueueSaveNote then queues another save instead of
		/// restarting the dispatcher.
		/// </summary>
		private bool _saving = false;
		/// <summary>
		/// Latches once an edited note differs from NoteCopy, so CanDiscard stays true even if the
		/// user types the original text back.
		/// </summary>
		private bool _edited = false;

		private DebounceDispatcher _autoSaveDispatcher { get; set; }
		private DebounceDispatcher _refreshLastModifiedDispatcher { get; set; }

		private const int AUTO_SAVE_INTERVAL = 5000;
		private const int REFRESH_LAST_MODIFIED_INTERVAL = 60000;

		protected ApplicationSession _session => IoC.Get<ApplicationSession>();

		/// <summary>
		/// The current herd's BP number takes precedence; the animal's own is used only when there
		/// is no current herd.
		/// </summary>
		protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

		protected Animal Animal => _session.CurrentLookupAnimal;

		public readonly DialogContent DiscardDialog = new DialogContent {
			Title = "Discard changes",
			Message = "Are you sure you want to discard the changes you have made?",
			PositiveButtonText = "Discard",
			NegativeButtonText = "Cancel",
			Destructive = true,
		};

		public readonly DialogContent CurrentNoteModifiedDialog = new DialogContent {
			Title = "Note updated",
			Message = "Note has been updated by another person, reopen from notes list.",
			PositiveButtonText = "OK",
		};

		public readonly DialogContent CurrentNoteDeletedDialog = new DialogContent {
			Title = "Note deleted",
			Message = "Note has been deleted by another person. Returning to notes list.",
			PositiveButtonText = "OK",
		};

		private AnimalNote _animalNote { get; set; }

		public bool Editing { get; private set; } = false;

		public AnimalNote NoteCopy { get; private set; }

		public AnimalNote LastSavedNote { get; private set; }

		public AnimalNote AnimalNote => _animalNote;

		public List<AnimalNoteCategory> AnimalNoteCategories { get; private set; }

		public string Title
		{
			get
			{
				if (Animal == null)
					return string.Empty;

				// A male animal with management number 123 gives "Bull 123"; with no management
				// number, SecondaryIdentifier is shown instead.
				return string.Format("{0} {1}", AnimalIsMale ? "Bull" : "Cow", Animal.ManagementNumber?.ToString() ?? Animal.SecondaryIdentifier);
			}
		}

		public bool AnimalIsMale => Animal != null && Animal.Sex == Sex.Male;

		public AnimalNoteCategory SelectedCategory { get; set; }

		public string NextText => "Done";

		/// <summary>
		/// An existing note needs herd record permission and valid text; a new note needs some
		/// change from its empty start and valid text.
		/// </summary>
		public bool CanNext => Editing ? HasCurrentHerdRecordPermission && NoteTextIsValid : CanDiscard && NoteTextIsValid;

		/// <summary>
		/// Whitespace-only text is invalid, and only leading whitespace is ignored for the limit,
		/// so 1000 characters plus one trailing space (1001) fails.
		/// </summary>
		public bool NoteTextIsValid => _animalNote == null ? false : !string.IsNullOrEmpty(_animalNote.Note.Trim()) && !(_animalNote.Note.TrimStart().Length > MAX_NOTE_LENGTH);

		public bool HasCurrentHerdRecordPermission => _session.CurrentHerd?.RecordPermission ?? false;

		public bool CanDiscard => _animalNote == null ? false : OriginalAnimalNoteChanged() || _edited;

		public string MaxLengthReachedMessage => "1,000 character limit reached.";

		public string CreatedDateText => _animalNote.CreatedDate.GetDateTheWayEliLikesIt(false);

		public string LastModifiedDateText => DateToTitleCase(_animalNote.LastModifiedDate.GetDifferenceStringWithHours(DateTime.Now, "ago", "time", true));

		/// <summary>
		/// In edit mode RefreshLastModified is subscribed, so each invoke restarts the 60000
		/// debouncer, which invokes this again; removing the handler is what ends that cycle.
		/// </summary>
		public Action UpdateLastModified { get; set; }

		public AddNoteViewModel(
			DataContext context,
			ApplicationSettings settings)
		{
			_dataContext = context;
			_settings = settings;
		}

		public void Initialise()
		{
			AnimalNoteCategories = _dataContext.Categories.GetAll().ToList();

			if (_session.EditNoteId.HasValue) {
				_animalNote = _dataContext.AnimalNotes.GetNoteByIdForEditing(_session.EditNoteId.Value, RelevantAnimalGroupBpNumber, Animal.AnimalKey);
				// Stored beside EditNoteId in the session; every exit path clears both together.
				_session.EditNoteLastModified = _animalNote.LastModifiedDate;
				Editing = true;

				StartAutoSaveDebouncer();

				StartLastModifiedDebouncer();

				UpdateLastModified += RefreshLastModified;
				// The read flag is persisted at once, before the snapshots below are taken.
				_animalNote.IsUnread = false;
				_dataContext.AnimalNotes.Update(_animalNote);
			} else {
				// A new note is not stored until its first autosave; category 1 is the default.
				_animalNote = new AnimalNote() {
					Id = Guid.NewGuid(),
					AnimalGroupBpNumber = RelevantAnimalGroupBpNumber,
					AnimalKey = Animal.AnimalKey,
					CategoryId = 1,
					Note = string.Empty,
					CreatedDate = DateTime.Now,
					CreatedByUserId = _settings.UserID
				};
				Editing = false;
			}

			// Falls back to the first category when the note's id is not in the list; ElementAt(0)
			// throws if the list is empty.
			var selectedCategory = AnimalNoteCategories.Where(x => x.Id == _animalNote.CategoryId).FirstOrDefault();
			if (selectedCategory != null)
				SelectedCategory = selectedCategory;
			else
				SelectedCategory = AnimalNoteCategories.ElementAt(0);

			// Both snapshots are built before Status becomes Editing.
			LastSavedNote = new AnimalNote(_animalNote);
			NoteCopy = new AnimalNote(_animalNote);
			_animalNote.Status = AnimalNoteStatus.Editing;
		}

		/// <summary>
		/// Stops the refresh cycle and clears the session edit markers, but neither cancels the
		/// autosave nor saves.
		/// </summary>
		public void EditedNoteReceivedUpdate()
		{
			UpdateLastModified -= RefreshLastModified;
			_session.EditNoteId = null;
			_session.EditNoteLastModified = null;
		}

		public void SaveNoteForUpload()
		{
			CancelDebouncers();
			UpdateLastModified -= RefreshLastModified;

			// With no change from the original this acts as a discard: an edited note gets
			// NoteCopy back and an autosaved new note is deleted.
			if (!CanDiscard)
				DiscardChanges();
			else
			{
				_animalNote.Note = _animalNote.Note.Trim();
				_animalNote.Status = AnimalNoteStatus.ReadyForUpload;
				_session.EditNoteId = null;
				_session.EditNoteLastModified = null;

				SaveNote(true);

				TroubleshootingSupportService.Instance.RecordEvent(
					EventCategory.Notes,
					"Done",
					AnimalNoteCategories.Where(x => x.Id == _animalNote.CategoryId).FirstOrDefault()?.CategoryName ?? "unknown"
				);
			}
		}

		/// <summary>
		/// A finishing save always writes; an autosave writes only when CanNext holds and text or
		/// category changed since the last save (&amp;&amp; binds before ||). In edit mode it then
		/// raises UpdateLastModified once anything was saved, or when the text is empty.
		/// </summary>
		private void SaveNote(bool finishing = false)
		{
			if (!finishing)
				_saving = true;
			
			if (CanNext && ChangedSinceLastSave() || finishing)
			{
				_dataContext.AnimalNotes.SaveAnimalNote(_animalNote);
				if (!finishing)
				{
					LastSavedNote = new AnimalNote(_animalNote);
					_savedNote = true;
				}
			}

			_saving = false;

			if (Editing)
			{
				if (_savedNote || string.IsNullOrEmpty(_animalNote.Note.Trim()))
				UpdateLastModified?.Invoke();
			}
		}

		/// <summary>
		/// Only Note and CategoryId count as changes; with no snapshot any state counts as changed.
		/// </summary>
		private bool ChangedSinceLastSave()
		{
			if (LastSavedNote == null)
				return true;
			
			return _animalNote.Note != LastSavedNote.Note || _animalNote.CategoryId != LastSavedNote.CategoryId;
		}

		/// <summary>
		/// The modifier and time are stamped, and a save queued, only once the note differs from
		/// NoteCopy or was edited before.
		/// </summary>
		public void UpdateNoteText(string text)
		{
			_animalNote.Note = text;
			if (CanDiscard)
			{
				_animalNote.LastModifiedByUserId = _settings.UserID;
				_animalNote.LastModifiedDate = DateTime.Now;

				QueueSaveNote();
			}

			if (Editing && OriginalAnimalNoteChanged())
				_edited = true;
		}

		public void UpdateNoteCategory(int id)
		{
			_animalNote.CategoryId = id;
			if (CanDiscard)
			{
				_animalNote.LastModifiedByUserId = _settings.UserID;
				_animalNote.LastModifiedDate = DateTime.Now;

				QueueSaveNote();
			}

			if (Editing && OriginalAnimalNoteChanged())
				_edited = true;
		}

		/// <summary>
		/// Edit mode writes NoteCopy back over the stored note; a Downloaded original is restamped
		/// and marked ReadyForUpload so the revert is sent again.
		/// </summary>
		public void DiscardChanges()
		{
			CancelDebouncers();
			UpdateLastModified -= RefreshLastModified;
			_session.EditNoteId = null;
			_session.EditNoteLastModified = null;

			if (Editing)
			{
				if (NoteCopy.Status == AnimalNoteStatus.Downloaded)
				{
					NoteCopy.LastModifiedByUserId = _settings.UserID;
					NoteCopy.LastModifiedDate = DateTime.Now;
					NoteCopy.Status = AnimalNoteStatus.ReadyForUpload;
				}
				_dataContext.AnimalNotes.SaveAnimalNote(NoteCopy);
			}
			else if (_savedNote && _animalNote != null)
				_dataContext.AnimalNotes.DeleteById(_animalNote.Id);
		}

		/// <summary>
		/// Creates the dispatcher and schedules a first SaveNote only once; later calls do nothing.
		/// </summary>
		public void StartAutoSaveDebouncer()
		{
			if (_autoSaveDispatcher == null)
			{
				_autoSaveDispatcher = new DebounceDispatcher(AUTO_SAVE_INTERVAL);
				_autoSaveDispatcher.Debounce(() => SaveNote());
			}
		}

		public void StartLastModifiedDebouncer()
		{
			if (_refreshLastModifiedDispatcher == null)
			{
				_refreshLastModifiedDispatcher = new DebounceDispatcher(REFRESH_LAST_MODIFIED_INTERVAL);
				_refreshLastModifiedDispatcher.Debounce(() => UpdateLastModified?.Invoke());
			}
		}

		/// <summary>
		/// Dispatchers are cancelled but kept, so a later QueueSaveNote restarts or queues on them
		/// rather than creating new ones.
		/// </summary>
		public void CancelDebouncers()
		{
			if (_autoSaveDispatcher != null)
				_autoSaveDispatcher.CancelAllStepperTokens(false);
			if (_refreshLastModifiedDispatcher != null)
				_refreshLastModifiedDispatcher.CancelAllStepperTokens(false);
		}

		/// <summary>
		/// With no dispatcher one is created; during a save a further save is queued; an idle
		/// dispatcher is restarted. If a save is already pending nothing is added, since SaveNote
		/// reads the note's latest state when it runs.
		/// </summary>
		private void QueueSaveNote()
		{
			if (_autoSaveDispatcher == null)
				StartAutoSaveDebouncer();
			else if (_saving)
				_autoSaveDispatcher.QueueDebounce(() => SaveNote());
			else if (!_autoSaveDispatcher.IsRunning)
				_autoSaveDispatcher.RestartDebounce(() => SaveNote());
		}

		private void RefreshLastModified()
		{
			if (_refreshLastModifiedDispatcher == null)
				StartLastModifiedDebouncer();
			else
				_refreshLastModifiedDispatcher.RestartDebounce(() => UpdateLastModified?.Invoke());
		}

		public bool OriginalAnimalNoteChanged() => _animalNote.Note != NoteCopy.Note || _animalNote.CategoryId != NoteCopy.CategoryId;

		/// <summary>
		/// Initialise on the next instance reads this id to open that note for editing.
		/// </summary>
		public void EditNote(Guid id) {
			_session.EditNoteId = id;
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "Edit note");
		}

		/// <summary>
		/// "2 hours ago" becomes "2 hours ago" unchanged, while "today" becomes "Today"; only the
		/// first character is upper-cased.
		/// </summary>
		private string DateToTitleCase(string s) {
			if (string.IsNullOrEmpty(s))
				return s;
			if (s.Length == 1)
				return s.ToUpper();
			return s.Remove(1).ToUpper() + s.Substring(1);
		}
	}
}
