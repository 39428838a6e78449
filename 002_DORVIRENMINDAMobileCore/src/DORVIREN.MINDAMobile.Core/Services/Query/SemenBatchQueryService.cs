using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The bull codes and semen batches the user has used, offered again as favourites.</summary>
    public class SemenBatchQueryService : QueryServiceBase<SemenBatch>
    {
        public SemenBatchQueryService() : base(null, new object())
        {
        }

        public SemenBatchQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The batches, last used first.</summary>
        public virtual List<SemenBatch> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<SemenBatch>().ToList().OrderByDescending(x => x.LastUsed).ToList();
            }
        }

        /// <summary>Rewrites every batch's last-used date in the database's date format (rows written in an older format cannot be read).</summary>
        public virtual void UpdateAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Execute($"UPDATE {nameof(SemenBatch)} SET {nameof(SemenBatch.LastUsed)} = ?", DateTime.Now);
            }
        }
    }
}
