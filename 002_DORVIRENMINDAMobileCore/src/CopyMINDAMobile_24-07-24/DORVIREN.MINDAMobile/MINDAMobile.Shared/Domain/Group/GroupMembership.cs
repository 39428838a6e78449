/*
 * Records one animal key's membership in a group, with an auto-incremented row key and indexed
 * group, animal and BP-number columns.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;

using SQLite;

using SQLiteNetExtensions.Attributes;

using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class GroupMembership
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[Indexed]
		public string AnimalGroupBPNumber { get; set; }

		[Indexed]
		public Guid GroupId { get; set; }

		[Indexed]
		public int AnimalKey { get; set; }
	}
}
