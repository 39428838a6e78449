/*
 * Holds a pending feeder calf event for the list, adding nothing and inheriting every member from
 * its base class.
 */
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecoveredNaitOnlyFeederCalfGroupModel : RecentNaitOnlyFeederCalfGroupModel
    {
        public RecoveredNaitOnlyFeederCalfGroupModel(NaitOnlyFeederCalfEvent feederCalfEvent) : base(feederCalfEvent)
        {
        }
    }
}
