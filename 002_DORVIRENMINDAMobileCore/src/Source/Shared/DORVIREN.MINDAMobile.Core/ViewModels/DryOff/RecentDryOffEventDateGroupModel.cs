/*
 * Holds the recent dry-off batches and recovered batches that share one event date, with the date
 * converted to local time before formatting.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentDryOffEventDateGroupModel
    {
        public DateTime EventDate { get; set; }

        public string EventDateDisplay => EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public List<RecentDryOffEventBatchViewModel> Batches { get; set; }

        public List<RecoveredDryOffEventBatchViewModel> RecoveredBatches { get; set; }
    }
}
