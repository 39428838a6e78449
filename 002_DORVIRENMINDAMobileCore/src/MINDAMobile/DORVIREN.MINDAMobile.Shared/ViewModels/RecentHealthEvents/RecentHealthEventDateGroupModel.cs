/*
 * Holds the recent event batches, recovered batches and recovered dry-off treatment batches shown
 * under one event date, which is converted to local time for display.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentHealthEventDateGroupModel
    {
        public DateTime EventDate { get; set; }
        public string EventDateDisplay => EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
        public List<RecentHealthEventBatchViewModel> Batches { get; set; }
        public List<RecoveredHealthEventBatchViewModel> RecoveredBatches { get; set; }
        public List<RecoveredHealthEventBatchViewModel> RecoveredDryOffTreatmentBatches { get; set; }
    }
}
