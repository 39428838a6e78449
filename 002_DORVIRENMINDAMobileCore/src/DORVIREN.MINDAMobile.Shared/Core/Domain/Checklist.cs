/*
 * SQLite-mapped checklist for one animal group, keyed by Guid and indexed on name and group BP
 * number. Besides the general created and modified stamps, it keeps separate user-and-date pairs
 * for name/description changes, the completed flag and the deleted flag, so each kind of change
 * has its own audit stamp. The ChecklistWith* types call the copy constructor to take these fields
 * before attaching animal data.
 */
using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class Checklist
	{
		public Checklist()
		{
			
		}

		/// <summary>
		/// Copies all twenty mapped properties; derived checklists get their base data only through
		/// this, so a property missing here is lost in every derived copy.
		/// </summary>
		public Checklist(Checklist checklist)
		{
			Id = checklist.Id;
			Name = checklist.Name;
            Description = checklist.Description;
			AnimalGroupBPNumber = checklist.AnimalGroupBPNumber;
			Status = checklist.Status;
			Type = checklist.Type;
			UploadedDate = checklist.UploadedDate;
			CreatedByUserId = checklist.CreatedByUserId;
			CreatedDate = checklist.CreatedDate;
			LastModifiedByUserId = checklist.LastModifiedByUserId;
			LastModifiedDate = checklist.LastModifiedDate;
			LastNameDescriptionChangedByUserId = checklist.LastNameDescriptionChangedByUserId;
			LastNameDescriptionChangedDate = checklist.LastNameDescriptionChangedDate;
			Completed = checklist.Completed;
			LastCompletedChangedByUserId = checklist.LastCompletedChangedByUserId;
			LastCompletedChangedDate = checklist.LastCompletedChangedDate;
			Deleted = checklist.Deleted;
			LastDeletedChangedByUserId = checklist.LastDeletedChangedByUserId;
			LastDeletedChangedDate = checklist.LastDeletedChangedDate;
			Downloaded = checklist.Downloaded;
		}

		[PrimaryKey]
		public Guid Id { get; set; }
		[Indexed]
		public string Name { get; set; }
        public string Description { get; set; }
		[Indexed]
		public string AnimalGroupBPNumber { get; set; }
		public ChecklistStatus Status { get; set; }
		public ChecklistType Type { get; set; }
		public DateTime? UploadedDate { get; set; }
		public string CreatedByUserId { get; set; }
		public DateTime CreatedDate { get; set; }
		public string LastModifiedByUserId { get; set; }
		public DateTime LastModifiedDate { get; set; }
		public string LastNameDescriptionChangedByUserId { get; set; }
		/// <summary>
		/// Unlike the completed and deleted change dates, this one is not nullable, so an unset
		/// value is DateTime.MinValue rather than null.
		/// </summary>
		public DateTime LastNameDescriptionChangedDate { get; set; }
		public bool Completed { get; set; }
		public string LastCompletedChangedByUserId { get; set; }
		public DateTime? LastCompletedChangedDate { get; set; }
		public bool Deleted { get; set; }
		public string LastDeletedChangedByUserId { get; set; }
		public DateTime? LastDeletedChangedDate { get; set; }
		public bool Downloaded { get; set; }
	}
}
