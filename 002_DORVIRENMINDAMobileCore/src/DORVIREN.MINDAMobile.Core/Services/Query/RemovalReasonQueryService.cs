/*
 * Keeps removal reasons in a local table and filters them by fate flags. Downloaded cause and
 * fate-code pairs are merged per cause code into one reason whose Fates combine every parsed fate
 * as bit flags. The table is then emptied and refilled in one transaction under the shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The reasons animals leave a herd, with the fates each applies to.</summary>
    public class RemovalReasonQueryService : QueryServiceBase<RemovalReason>
    {
        public RemovalReasonQueryService() : base(null, new object())
        {
        }

        public RemovalReasonQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual List<RemovalReason> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<RemovalReason>().ToList();
            }
        }

        /// <summary>The reasons that apply to a fate (culled, sold or died).</summary>
        public virtual List<RemovalReason> GetForFate(RemovalType fate)
        {
            // Bitwise test: a reason with Fates Culled|Sold matches a request for either fate.
            // GetAll takes the lock, and the filter runs in memory.
            return GetAll().Where(x => (x.Fates & fate) != 0).ToList();
        }

        /// <summary>Replaces the reasons with those downloaded; a reason's fate codes name the fates it applies to.</summary>
        public virtual void Add(List<FateCauseAndFateCodeDTO> removalReasons)
        {
            if (removalReasons == null)
            {
                // A null list leaves the table untouched, but an empty list still empties it.
                return;
            }

            // Entries without a cause code are skipped, and duplicate codes merge, taking the
            // description from the first entry. A fate code that fails the case-insensitive parse
            // adds 0, so a reason whose codes all fail ends with Fates 0 and matches no fate in
            // GetForFate.
            var reasons = removalReasons.Where(x => x.FateCause?.Code != null)
                .GroupBy(x => x.FateCause.Code)
                .Select(g => new RemovalReason
                {
                    Code = g.Key,
                    Description = g.First().FateCause.Description,
                    Fates = g.SelectMany(x => x.FateCodes ?? Array.Empty<string>())
                        .Select(code => Enum.TryParse<RemovalType>(code, true, out var fate) ? fate : 0)
                        .Aggregate((RemovalType)0, (all, fate) => all | fate)
                })
                .ToList();

            // The reasons are built before the lock is taken, so only the delete and insert hold
            // it.
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    _connection.DeleteAll<RemovalReason>();
                    _connection.InsertAll(reasons);
                });
            }
        }
    }
}
