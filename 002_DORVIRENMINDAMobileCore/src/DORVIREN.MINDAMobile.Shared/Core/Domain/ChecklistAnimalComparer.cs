/*
 * Treats two memberships as equal when their Guid Ids match, ignoring every other field; a null
 * argument throws instead of returning false.
 */
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class ChecklistAnimalComparer : IEqualityComparer<ChecklistMembership>
	{
		public bool Equals(ChecklistMembership x, ChecklistMembership y)
		{
			return x.Id == y.Id;
		}

		public int GetHashCode(ChecklistMembership obj)
		{
			return obj.Id.GetHashCode();
		}
	}
}
