/*
 * Groups recent Assign EID batches under one date for display. Ordinary and recovered batches are
 * kept in separate lists. A recovered batch passes its events to the base batch model and also
 * keeps the batch IDs it was built from.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecoveredAssignEidBatchModel : RecentAssignEidBatchModel
    {
        public RecoveredAssignEidBatchModel(List<AssignEidEvent> animalEvents, Guid[] batchIds) : base(animalEvents)
        {
            BatchIds = batchIds;
        }

        public Guid[] BatchIds { get; set; }
    }
    
    public class RecentAssignEidDateGroupModel
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// Date is converted to local time before formatting, so the day shown follows the device's
        /// time zone.
        /// </summary>
        public string DateDisplay { get { return Date.ToLocalTime().GetDateTheWayEliLikesIt(false); } }

        public List<RecentAssignEidBatchModel> Batches { get; set; }

        public List<RecoveredAssignEidBatchModel> RecoveredBatches { get; set; }
    }
}
