/*
 * SQLite-mapped link row placing one animal, by animal key, on one checklist, by ChecklistId,
 * within an animal group, with an index on each of the three. It carries a checked flag, flags for
 * showing milk and meat withholding, and separate user-and-date stamps for checked and deleted
 * changes. ChecklistAnimalComparer compares these rows by Id alone.
 */
using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class ChecklistMembership
	{
        public ChecklistMembership()
        {
            
        }

		/// <summary>
		/// Copies all eighteen properties; any property added to the class but not here resets to
		/// its default in copies.
		/// </summary>
		public ChecklistMembership(ChecklistMembership membership)
		{
			Id = membership.Id;
			AnimalGroupBPNumber = membership.AnimalGroupBPNumber;
			ChecklistId = membership.ChecklistId;
			AnimalKey = membership.AnimalKey;
			CreatedByUserId = membership.CreatedByUserId;
			CreatedDate = membership.CreatedDate;
			LastModifiedByUserId = membership.LastModifiedByUserId;
			LastModifiedDate = membership.LastModifiedDate;
            Checked = membership.Checked;
            ShowMilkWithholding = membership.ShowMilkWithholding;
            ShowMeatWithholding = membership.ShowMeatWithholding;
            LastCheckedChangedByUserId = membership.LastCheckedChangedByUserId;
			LastCheckedChangedDate = membership.LastCheckedChangedDate;
			Deleted = membership.Deleted;
			LastDeletedChangedByUserId = membership.LastDeletedChangedByUserId;
			LastDeletedChangedDate = membership.LastDeletedChangedDate;
			UploadedDate = membership.UploadedDate;
			Downloaded = membership.Downloaded;
		}

		[PrimaryKey]
		public Guid Id { get; set; }
		[Indexed]
		public string AnimalGroupBPNumber { get; set; }
		/// <summary>
		/// A plain indexed Guid with no foreign-key attribute, so the link to a Checklist row rests
		/// only on matching values.
		/// </summary>
		[Indexed]
		public Guid ChecklistId { get; set; }
		[Indexed]
		public int AnimalKey { get; set; }
		public string CreatedByUserId { get; set; }
		public DateTime CreatedDate { get; set; }
		public string LastModifiedByUserId { get; set; }
		public DateTime LastModifiedDate { get; set; }
        public bool Checked { get; set; }
        public bool ShowMilkWithholding { get; set; }
        public bool ShowMeatWithholding { get; set; }
        public string LastCheckedChangedByUserId { get; set; }
		/// <summary>
		/// Nullable, so a membership whose checked state was never changed can hold null here.
		/// </summary>
		public DateTime? LastCheckedChangedDate { get; set; }
		public bool Deleted { get; set; }
		public string LastDeletedChangedByUserId { get; set; }
		public DateTime? LastDeletedChangedDate { get; set; }
		public DateTime? UploadedDate { get; set; }
		public bool Downloaded { get; set; }
	}
}
