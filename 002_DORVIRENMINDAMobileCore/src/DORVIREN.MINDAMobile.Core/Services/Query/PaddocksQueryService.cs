/*
 * Reads and writes a farm's paddocks and builds farm-walk rows that pair each paddock with two of
 * its pasture covers. Both walk queries pass two selector functions to BuildFarmWalk. The builder
 * loads the farm's covers once, sorts them newest first and groups them by paddock, so each
 * selector sees one paddock's covers newest first. Every public method runs inside a
 * QueryServiceLocker on the lock object given at construction. BuildFarmWalk takes no lock of its
 * own and is only called from inside one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The paddocks of the farms and the farm walks over them.</summary>
    public class PaddocksQueryService : QueryServiceBase<Paddock>
    {
        /// <summary>
        /// Passes a null connection and a lock object of its own, which no other service shares.
        /// </summary>
        public PaddocksQueryService() : base(null, new object())
        {
        }

        public PaddocksQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual void DeleteAllPaddocksForFarm(int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Deletes every paddock row of the farm in one statement; pasture covers of those
                // paddocks stay in their table.
                _connection.Table<Paddock>().Delete(x => x.FarmId == farmId);
            }
        }

        public virtual void UpdatePaddocks(IEnumerable<Paddock> paddocks)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The list goes to InsertOrReplaceAll, which inserts with OR REPLACE, so a paddock
                // whose primary key is already stored is overwritten.
                _connection.InsertOrReplaceAll(paddocks.ToList());
            }
        }

        /// <summary>
        /// The farm's paddocks in walk order, each with the cover recorded on <paramref name="date"/> (latest) and the last
        /// cover before it (previous).
        /// </summary>
        public virtual List<FarmWalkPaddock> GetFarmWalk(int farmId, DateTime date)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Covers arrive newest first, so each FirstOrDefault takes the most recent match.
                // Example: covers on the 10th, 5th and 1st with date the 5th give latest 5th and
                // previous 1st. With date the 7th they give latest null and previous 5th.
                return BuildFarmWalk(farmId, covers => covers.FirstOrDefault(x => x.Date.Date == date.Date),
                    covers => covers.FirstOrDefault(x => x.Date.Date < date.Date));
            }
        }

        /// <summary>
        /// The day of the farm's last walk (MinValue when it has none) and its paddocks, each with its latest cover up to
        /// that day and the cover before that.
        /// </summary>
        public virtual Tuple<DateTime, List<FarmWalkPaddock>> GetMostRecentFarmWalk(int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows are read into memory before .Date is taken. DefaultIfEmpty makes Max return
                // MinValue, instead of throwing, for a farm with no covers.
                var lastWalk = _connection.Table<PastureCover>().Where(x => x.FarmId == farmId).ToList()
                    .Select(x => x.Date.Date)
                    .DefaultIfEmpty(DateTime.MinValue)
                    .Max();
                // lastWalk is the newest cover day on the farm, so latest is each paddock's newest
                // cover, which may come from an earlier day than the walk. Previous skips that
                // cover and takes the next one in newest-first order.
                var paddocks = BuildFarmWalk(farmId, covers => covers.FirstOrDefault(x => x.Date.Date <= lastWalk),
                    covers => covers.Where(x => x.Date.Date <= lastWalk).Skip(1).FirstOrDefault());
                return Tuple.Create(lastWalk, paddocks);
            }
        }

        private List<FarmWalkPaddock> BuildFarmWalk(int farmId, Func<List<PastureCover>, PastureCover> latest, Func<List<PastureCover>, PastureCover> previous)
        {
            // The lookup keeps the newest-first order within each paddock's group. Looking up a
            // paddock with no covers gives an empty sequence, so both of its selected covers are
            // null.
            var covers = _connection.Table<PastureCover>().Where(x => x.FarmId == farmId).ToList()
                .OrderByDescending(x => x.Date)
                .ToLookup(x => x.PaddockId);

            return _connection.Table<Paddock>().Where(x => x.FarmId == farmId).OrderBy(x => x.WalkOrder).ToList()
                .Select(p =>
                {
                    // Materialised once so both selectors read the same list.
                    var paddockCovers = covers[p.ID].ToList();
                    return new FarmWalkPaddock
                    {
                        ID = p.ID,
                        FarmId = p.FarmId,
                        Name = p.Name,
                        WalkOrder = p.WalkOrder,
                        Area = p.Area,
                        InRotation = p.InRotation,
                        LatestPastureCover = latest(paddockCovers),
                        PreviousPastureCover = previous(paddockCovers)
                    };
                })
                .ToList();
        }
    }
}
