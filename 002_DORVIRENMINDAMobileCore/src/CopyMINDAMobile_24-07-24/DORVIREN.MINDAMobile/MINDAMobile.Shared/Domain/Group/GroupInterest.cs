/*
 * Pairs an AnimalGroupBPNumber with a group Id; both columns are indexed and no primary key is
 * declared.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;

using SQLite;

using SQLiteNetExtensions.Attributes;

using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class GroupInterest
	{
		[Indexed]
		public string AnimalGroupBPNumber { get; set; }
		[Indexed]
		public Guid GroupId { get; set; }
	}
}
