/*
 * Caches the NAIT-only animals of each herd, meaning animals NAIT has that MINDA does not.
 * UpdateAll replaces a herd's cached animals as a whole. EIDExists and GetAllAvailable read them
 * back for a single herd. Every call holds the lock that came with the connection.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The animals registered in NAIT for each herd without being in MINDA.</summary>
    public class NaitOnlyAnimalsQueryService : QueryServiceBase<NaitOnlyAnimal>
    {
        public NaitOnlyAnimalsQueryService() : base(null, new object())
        {
        }

        public NaitOnlyAnimalsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>Replaces the herd's NAIT-only animals with those downloaded.</summary>
        public virtual void UpdateAll(List<NaitOnlyAnimal> naitOnlyAnimals, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    // Only this herd's rows are removed, so other herds' cached animals survive.
                    _connection.Table<NaitOnlyAnimal>().Delete(x => x.AnimalGroupBPNumber == animalGroupBPNumber);
                    // The list is inserted as given, and nothing here sets its herd number.
                    // Callers must fill in AnimalGroupBPNumber, or the rows will not be found
                    // under this herd. An empty list leaves the herd with no animals.
                    _connection.InsertAll(naitOnlyAnimals);
                });
            }
        }

        public virtual bool EIDExists(string eid, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // This is an exact match on the EID within this herd only. The same EID under
                // another herd does not count.
                return _connection.Table<NaitOnlyAnimal>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.EId == eid).Count() > 0;
            }
        }

        /// <summary>The herd's NAIT-only animals (those a removal can be recorded for).</summary>
        public virtual List<NaitOnlyAnimalWithSelection> GetAllAvailable(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Each row is wrapped in a NaitOnlyAnimalWithSelection built from it. All of the
                // herd's rows are returned, with no further filter.
                return _connection.Table<NaitOnlyAnimal>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Select(x => new NaitOnlyAnimalWithSelection(x))
                    .ToList();
            }
        }
    }
}
