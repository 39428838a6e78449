/*
 * Reads the matings for the herd's animals, holding the lock that was passed in with the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The matings MINDA holds for the herd's animals.</summary>
    public class MatingsQueryService : QueryServiceBase<Mating>
    {
        public MatingsQueryService() : base(null, new object())
        {
        }

        public MatingsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The animal's matings between the two dates, latest first.</summary>
        public virtual List<Mating> GetPreviousMatingsForAnimal(int animalKey, DateTime minMatingDate, DateTime maxMatingDate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only the animal-key filter runs in SQLite. The date range is then applied in
                // memory and includes both bounds, so matings with no date never appear. With
                // bounds at day 10 and day 20, matings on day 10 and on day 20 are both kept, and
                // day 21 is dropped.
                return _connection.Table<Mating>().Where(x => x.AnimalKey == animalKey).ToList()
                    .Where(x => x.MatingDate.HasValue && x.MatingDate.Value >= minMatingDate && x.MatingDate.Value <= maxMatingDate)
                    .OrderByDescending(x => x.MatingDate)
                    .ToList();
            }
        }
    }
}
