/*
 * Builds the notes tab for one animal. LoadData reads the animal's display notes into a single
 * section whose header counts notes not yet uploaded, with one row per note, newest first. Without
 * notes it builds an empty "No notes" section and shows the no-data message. AddNote and EditNote
 * set the session's EditNoteId, and LoadData puts Animal into CurrentLookupAnimal;
 * AddNoteViewModel reads both when it opens. Animal must be set before LoadData, HasUnreadNote or
 * DeleteNoteFromAnimal.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class AnimalNotesViewModel : IAnimalTabViewModel
	{
		private const string EMPTY_VALUE = "-";

		protected readonly DataContext _dataContext;
		protected readonly ApplicationSettings _settings;
		protected ApplicationSession _session => IoC.Get<ApplicationSession>();
		protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

		public readonly string NoDataMessage = "This animal has no notes recorded against it.";

		public AnimalNotesViewModel(
			DataContext context,
			ApplicationSettings settings)
		{
			_dataContext = context;
			_settings = settings;
			Data = new List<DataSectionModel>();
		}
		public Animal Animal { get; set; }

		public List<DataSectionModel> Data { get; set; }

		public bool ShouldShowNoDataMessage { get; private set; }

		public string NextButtonText => "Add note";

		public bool HasCurrentHerdRecordPermission => _session.HasCurrentHerdRecordPermission;

		public bool AddingNote { get; private set; }

		/// <summary>
		/// Queries the data context on every read rather than caching.
		/// </summary>
		public bool HasUnreadNote => _dataContext.AnimalNotes.CheckForUnreadNotes(Animal.AnimalKey, RelevantAnimalGroupBpNumber);

		public string AnimalNotesDownloadedMessage => _session.CurrentHerd?.AnimalNotesLastDownloadedDisplay ?? string.Empty;

		public void LoadData()
		{
			Data = new List<DataSectionModel>();
			
			var notes = _dataContext.AnimalNotes.GetAnimalNotesForDisplay(Animal.AnimalKey, RelevantAnimalGroupBpNumber);
			if (notes != null && notes.Any())
			{
				var unsentMessage = "All notes uploaded";
				// ReadyForUpload, Uploading and Editing count as unsent: 1 gives "1 unsent note",
				// 3 gives "3 unsent notes".
				var unsentCount = notes.Where(x => x.Status == AnimalNoteStatus.ReadyForUpload || x.Status == AnimalNoteStatus.Uploading || x.Status == AnimalNoteStatus.Editing).Count();
				if (unsentCount > 0)
					unsentMessage = $"{unsentCount} unsent note{(unsentCount > 1 ? "s" : "")}";
				var section = new DataSectionModel { Header = unsentMessage };
				section.HeaderBottomPadded = false;
				Data.Add(section);

				// Rows are ordered by LastModifiedDate, newest first; a note counts as sent when
				// its status is Uploaded or Downloaded, and each row looks up its category name.
				foreach (var note in notes.OrderByDescending(x => x.LastModifiedDate))
					section.Rows.Add(new NotesDataRowModel
					{
						Id = note.Id,
						LastModifiedDate = note.LastModifiedDate.GetDateTheWayEliLikesIt(false),
						Note = note.Note,
						CategoryLabel = _dataContext.Categories.GetName(note.CategoryId),
						SentToServer = note.Status == AnimalNoteStatus.Uploaded || note.Status == AnimalNoteStatus.Downloaded,
						HasHerdRecordPermission = HasCurrentHerdRecordPermission,
						IsUnread = note.IsUnread
					});
			}
			else
			{
				var section = new DataSectionModel { Header = "No notes" };

				Data.Add(section);
			}

			// Both branches add exactly one section, so First() finds it; only the "No notes"
			// section has no rows.
			ShouldShowNoDataMessage = !Data.First().Rows.Any();

			// Hands the animal to the add/edit note screen through the session.
			_session.CurrentLookupAnimal = Animal;
			AddingNote = false;
		}

		public bool DoesTabRequireSync()
		{
			// Relies on SyncFeature ordering: the tab asks for a sync until the last synced
			// feature reaches Notes.
			return _session.LastSyncedFeature < SyncFeature.Notes;
		}

		public DialogContent RequiredToSyncFeatureDialog
		{
			get => new DialogContent
			{
				Title = "Sync required",
				Message = "You must sync your herd data to use this new feature.",
				PositiveButtonText = "Sync now",
				NegativeButtonText = "Cancel"
			};
		}

		public DialogContent DeleteAnimalDialog() => new DialogContent {
			Title = "Delete note",
			Message = "Are you sure you want to delete this note?",
			PositiveButtonText = "Delete",
			NegativeButtonText = "Cancel",
			Destructive = true,
		};

		public void DeleteNoteFromAnimal(Guid id)
		{
			TroubleshootingSupportService.Instance.RecordEvent(
				EventCategory.Notes,
				"Delete note",
				"complete"
			);
			// Marks the note deleted with the current user and time, using the current herd's BP
			// number directly rather than RelevantAnimalGroupBpNumber.
			_dataContext.AnimalNotes.MarkAsDeletedById(id, _session.CurrentHerd.AnimalGroupBPNumber, Animal.AnimalKey, _settings.UserID, DateTime.Now);
		}

		/// <summary>
		/// Clearing EditNoteId makes AddNoteViewModel.Initialise create a new note rather than load
		/// one.
		/// </summary>
		public void AddNote() {
			AddingNote = true;
			_session.EditNoteId = null;
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "Add note");
		}

		public void EditNote(Guid id) {
			AddingNote = true;
			_session.EditNoteId = id;
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "Edit note");
		}
	}
}
