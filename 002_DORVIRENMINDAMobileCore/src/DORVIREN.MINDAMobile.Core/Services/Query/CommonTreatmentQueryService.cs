/*
 * Stores the user's common treatments in SQLite. All of them are read and sorted by LastUsed in
 * memory, and one is saved with InsertOrReplace after a new Guid is given when its Id is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The treatments the user saved to use again (common treatments).</summary>
    public class CommonTreatmentQueryService : QueryServiceBase<CommonTreatment>
    {
        public CommonTreatmentQueryService() : base(null, new object())
        {
        }

        public CommonTreatmentQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The saved treatments, last used first.</summary>
        public virtual List<CommonTreatment> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Sorting happens in memory after ToList. LINQ's ordering is stable, so treatments
                // with equal LastUsed keep table order.
                return _connection.Table<CommonTreatment>().ToList().OrderByDescending(x => x.LastUsed).ToList();
            }
        }

        /// <summary>Saves the treatment, new or changed.</summary>
        public override void Update(CommonTreatment commonTreatment)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // With an empty Id every new treatment would replace the same row, so a fresh Guid
                // is set on the object itself and the caller sees it.
                if (commonTreatment.Id == Guid.Empty)
                {
                    commonTreatment.Id = Guid.NewGuid();
                }
                _connection.InsertOrReplace(commonTreatment);
            }
        }
    }
}
