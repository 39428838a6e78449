/*
 * Stores a group as a SQLite row keyed by DatabaseId, with a separate indexed Id, and lets a group
 * be carried together with a list of animal keys.
 */
using DORVIREN.MINDASuite.Core.Utilities;

using SQLite;

using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class Group
	{
		[PrimaryKey]
		public Guid DatabaseId { get; set; }

		[Indexed]
		public Guid Id { get; set; }

		public int? RuleId { get; set; }

		[Indexed]
		public string Name { get; set; }

		[Indexed]
		public string AnimalGroupBPNumber { get; set; }
		public GroupStatus Status { get; set; }
		public SetType Type { get; set; }
		public DateTime? UploadedDate { get; set; }
		public int CreatedById { get; set; }
		public int ModifiedById { get; set; }
	}

	public class GroupWithAnimalKeys : Group
	{
		public GroupWithAnimalKeys()
		{
		}

		/// <summary>
		/// Copies the stored fields one by one, so a field added to Group must be added here too or
		/// the copy drops it; the key list is kept by reference, not duplicated.
		/// </summary>
		public GroupWithAnimalKeys(Group group, List<int> animalKeys)
		{
			DatabaseId = group.DatabaseId;
			Id = group.Id;
			RuleId = group.RuleId;
			Name = group.Name;
			AnimalGroupBPNumber = group.AnimalGroupBPNumber;
			Status = group.Status;
			Type = group.Type;
			UploadedDate = group.UploadedDate;
			CreatedById = group.CreatedById;
			ModifiedById = group.ModifiedById;
			AnimalKeys = animalKeys;
		}
		public List<int> AnimalKeys { get; set; }
	}
}
