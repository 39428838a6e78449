using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>How far each herd's last sync got (the features added over the app's versions, in order).</summary>
    public class LastSyncStatusQueryService : QueryServiceBase<LastSyncStatus>
    {
        public LastSyncStatusQueryService() : base(null, new object())
        {
        }

        public LastSyncStatusQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual LastSyncStatus Get(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Find<LastSyncStatus>(animalGroupBPNumber);
            }
        }

        /// <summary>Whether the herd's last sync included <paramref name="feature"/> (or a later one).</summary>
        public virtual bool HasSyncedFeature(string animalGroupBPNumber, SyncFeature feature)
        {
            var status = Get(animalGroupBPNumber);
            return status != null && status.LastSyncedFeature >= feature;
        }

        /// <summary>Records the herd's last synced feature where none is recorded yet.</summary>
        public virtual void Add(string animalGroupBPNumber, SyncFeature feature)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                if (_connection.Find<LastSyncStatus>(animalGroupBPNumber) == null)
                {
                    _connection.Insert(new LastSyncStatus { AnimalGroupBPNumber = animalGroupBPNumber, LastSyncedFeature = feature });
                }
            }
        }

        public virtual void Update(string animalGroupBPNumber, SyncFeature feature)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.InsertOrReplace(new LastSyncStatus { AnimalGroupBPNumber = animalGroupBPNumber, LastSyncedFeature = feature });
            }
        }
    }
}
