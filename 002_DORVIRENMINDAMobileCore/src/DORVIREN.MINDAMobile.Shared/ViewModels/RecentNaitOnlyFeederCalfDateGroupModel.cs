/*
 * One row of the recent-events list: its event date plus a processed or a pending feeder calf
 * group.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentNaitOnlyFeederCalfDateGroupModel
    {
        public DateTime Date { get; set; }
        public RecentNaitOnlyFeederCalfGroupModel FeederCalfGroup { get; set; }
        public RecoveredNaitOnlyFeederCalfGroupModel FeederCalfPendingGroup { get; set; }
    }
}
