/*
 * Batch summary for events recovered from saved event batches, keeping the ids of those batches
 * next to the inherited display values.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Timers;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecoveredLiveweightBatchModel : RecentLiveweightBatchModel
	{
		public RecoveredLiveweightBatchModel(IEnumerable<LiveweightEvent> animalEvents, Guid[] batchIds) : base(animalEvents) {
			BatchIds = batchIds;
		}
		/// <summary>
		/// BeginEditRecoveredEvent copies these into the session batch's RecoveredBatchIds.
		/// </summary>
		public Guid[] BatchIds { get; set; }
	}
}
