/*
 * Models a herd audit and its per-animal membership rows for SQLite storage, plus wrappers that
 * attach animals to an audit. Every wrapper's two-argument constructor calls the base HerdAudit
 * copy constructor, then adds plain animal keys, view-model animals or membership rows.
 * HerdAuditMembership has its own copy constructor, and HerdAuditAnimalComparer matches
 * memberships by Id alone.
 */
using DORVIREN.MINDAMobile.Core.ViewModels;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;

using static SQLite.SQLite3;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class HerdAudit
    {
		public const string GROUP_NAME_WHOLE_HERD = "Whole herd";

        public HerdAudit()
        {
        }

        /// <summary>
        /// A field added to HerdAudit must be copied here, or every wrapper built from an audit
        /// will lose it; the copy keeps the same Id as its source.
        /// </summary>
        public HerdAudit(HerdAudit audit)
        {
            Id = audit.Id;
            Name = audit.Name;
            GroupName = audit.GroupName;
            Description = audit.Description;
            AnimalGroupBPNumber = audit.AnimalGroupBPNumber;
            Status = audit.Status;
            UploadedDate = audit.UploadedDate;
            CreatedByUserId = audit.CreatedByUserId;
            CreatedDate = audit.CreatedDate;
            LastModifiedByUserId = audit.LastModifiedByUserId;
            LastModifiedDate = audit.LastModifiedDate;
            LastNameDescriptionChangedByUserId = audit.LastNameDescriptionChangedByUserId;
            LastNameDescriptionChangedDate = audit.LastNameDescriptionChangedDate;
            Completed = audit.Completed;
            LastCompletedChangedByUserId = audit.LastCompletedChangedByUserId;
            LastCompletedChangedDate = audit.LastCompletedChangedDate;
            Deleted = audit.Deleted;
            LastDeletedChangedByUserId = audit.LastDeletedChangedByUserId;
            LastDeletedChangedDate = audit.LastDeletedChangedDate;
            SelectedGroupId = audit.SelectedGroupId;
            Downloaded = audit.Downloaded;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public string Name { get; set; }

        public string GroupName { get; set; }

        public string Description { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        public HerdAuditStatus Status { get; set; }

        public DateTime? UploadedDate { get; set; }

        public string CreatedByUserId { get; set; }

        public DateTime CreatedDate { get; set; }

        public string LastModifiedByUserId { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string LastNameDescriptionChangedByUserId { get; set; }

        public DateTime LastNameDescriptionChangedDate { get; set; }

        public bool Completed { get; set; }

        public string LastCompletedChangedByUserId { get; set; }

        public DateTime? LastCompletedChangedDate { get; set; }

        public bool Deleted { get; set; }

        public string LastDeletedChangedByUserId { get; set; }

        public DateTime? LastDeletedChangedDate { get; set; }

		public Guid? SelectedGroupId { get; set; }

		public bool Downloaded { get; set; }
	}



	/// <summary>
	/// Pairs an audit with bare animal keys; the list is kept by reference.
	/// </summary>
	public class HerdAuditWithAnimalKeys : HerdAudit
	{
		public HerdAuditWithAnimalKeys() : base()
		{
		}

		public HerdAuditWithAnimalKeys(HerdAudit audit, List<int> animalKeys) : base(audit)
		{
			AnimalKeys = animalKeys;
		}
		public List<int> AnimalKeys { get; set; }
	}

	/// <summary>
	/// Pairs an audit with view-model animals whose keys are derived on each read rather than
	/// stored.
	/// </summary>
	public class HerdAuditWithAnimalModels : HerdAudit
	{
		public HerdAuditWithAnimalModels() : base()
		{
		}

		public HerdAuditWithAnimalModels(HerdAudit audit, List<HerdAuditAnimalModel> animals) : base(audit)
		{
			// ToList takes a new list, so later changes to the caller's list do not reach Animals;
			// a null argument throws.
			Animals = animals.ToList();
        }

		public List<HerdAuditAnimalModel> Animals { get; set; }

		/// <summary>
		/// Skips animals with no key and returns an empty list when Animals is null; keys 4, null,
		/// 9 give [4, 9], built anew on each read.
		/// </summary>
		public List<int> AnimalKeys => Animals?.Where(x => x.AnimalKey.HasValue).Select(x => x.AnimalKey.Value).ToList() ?? new List<int>();

		/// <summary>
		/// Replaces the animals with a fresh list copy, so AnimalKeys reflects them on its next
		/// read.
		/// </summary>
		public void SetAnimals(List<HerdAuditAnimalModel> animals)
		{
			Animals = animals.ToList();
		}
	}

	/// <summary>
	/// Pairs an audit with its membership rows, copied into a new list on construction.
	/// </summary>
	public class HerdAuditWithMembership : HerdAudit
    {
        public HerdAuditWithMembership() : base()
        {
        }

		public HerdAuditWithMembership(HerdAudit audit, IEnumerable<HerdAuditMembership> animals) : base(audit)
        {
            Animals = animals.ToList();
        }

		public List<HerdAuditMembership> Animals { get; set; }
    }

    /// <summary>
    /// One animal's row within an audit, linking HerdAuditId to an optional AnimalKey with its
    /// audit state, entered Id, note and change history.
    /// </summary>
    public class HerdAuditMembership
    {
		public HerdAuditMembership()
		{
		}

		/// <summary>
		/// Builds a separate object by assigning fields from the source, so later edits to the
		/// copy's fields leave the source untouched.
		/// </summary>
		public HerdAuditMembership(HerdAuditMembership membership)
        {
            Id = membership.Id;
            AnimalGroupBPNumber = membership.AnimalGroupBPNumber;
            HerdAuditId = membership.HerdAuditId;
            AnimalKey = membership.AnimalKey;
            CreatedByUserId = membership.CreatedByUserId;
            CreatedDate = membership.CreatedDate;
            LastModifiedByUserId = membership.LastModifiedByUserId;
            LastModifiedDate = membership.LastModifiedDate;
            LastHerdAuditStateChangedByUserId = membership.LastHerdAuditStateChangedByUserId;
            LastHerdAuditStateChangedDate = membership.LastHerdAuditStateChangedDate;
            Deleted = membership.Deleted;
            LastDeletedChangedByUserId = membership.LastDeletedChangedByUserId;
            LastDeletedChangedDate = membership.LastDeletedChangedDate;
            UploadedDate = membership.UploadedDate;
            Downloaded = membership.Downloaded;
            HerdAuditAnimalState = membership.HerdAuditAnimalState;
            HerdAuditEnteredId = membership.HerdAuditEnteredId;
            HerdAuditNote = membership.HerdAuditNote;
		}

		[PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        [Indexed]
        public Guid HerdAuditId { get; set; }

		/// <summary>
		/// Nullable, so a membership row can exist with no animal key.
		/// </summary>
		[Indexed]
		public int? AnimalKey { get; set; }

		public string CreatedByUserId { get; set; }

        public DateTime CreatedDate { get; set; }

        public string LastModifiedByUserId { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string LastHerdAuditStateChangedByUserId { get; set; }

        public DateTime? LastHerdAuditStateChangedDate { get; set; }

        public bool Deleted { get; set; }

        public string LastDeletedChangedByUserId { get; set; }

        public DateTime? LastDeletedChangedDate { get; set; }

        public DateTime? UploadedDate { get; set; }

		public bool Downloaded { get; set; }
		public HerdAuditAnimalState HerdAuditAnimalState { get; set; }
		public string HerdAuditEnteredId { get; set; }
        public string HerdAuditNote { get; set; }
		public bool Scanned { get; set; }

	}

    /// <summary>
    /// Two memberships are equal when their Ids match, whatever their other fields, so Distinct or
    /// a HashSet with this comparer keeps one row per Id; hashes come from the same Id, so equal
    /// items hash alike.
    /// </summary>
    public class HerdAuditAnimalComparer : IEqualityComparer<HerdAuditMembership>
    {
        public bool Equals(HerdAuditMembership x, HerdAuditMembership y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(HerdAuditMembership obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
