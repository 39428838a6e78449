using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>How far a herd's last sync got, in the features the app has learnt to sync over its versions.</summary>
    public class LastSyncStatus
    {
        [PrimaryKey]
        public string AnimalGroupBPNumber { get; set; }

        public SyncFeature LastSyncedFeature { get; set; }
    }
}
