/*
 * Event data naming the updated sync feature, the animal group BP number and an enrolled flag, all
 * fixed at construction.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Events
{
	public class UpdateCacheEventArgs : EventArgs
	{
		/// <summary>
		/// Feature that has been updated
		/// </summary>
		public SyncFeature SyncFeature { get; private set; }
		/// <summary>
		/// BP number
		/// </summary>
		public string AnimalGroupBPNumber { get; private set; }

		public bool Enrolled { get; private set; }

		/// <summary>
		/// The enrolled flag comes before the BP number here, unlike the order in which the
		/// properties are declared.
		/// </summary>
		public UpdateCacheEventArgs (SyncFeature syncFeature, bool enrolled, string animalGroupBPNumber)
		{
			SyncFeature = syncFeature;
            Enrolled = enrolled;
			AnimalGroupBPNumber = animalGroupBPNumber;
		}

	}
}
