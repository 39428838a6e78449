/*
 * Keeps the herd's cows-to-mate entries in SQLite and builds them up for display. GetAll attaches
 * each entry's animal, with its child rows and the events it is associated with. AddContracts adds
 * contracts to entries already loaded that way. DeleteOldCowsToMate prunes entries whose animal
 * has left the herd.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The animals the user listed to mate (the cows-to-mate list), with their animals.</summary>
    public class CowsToMateQueryService : QueryServiceBase<CowToMate>
    {
        public CowsToMateQueryService() : base(null, new object())
        {
        }

        public CowsToMateQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The herd's list, newest first, each with its animal's matings, heats and events.</summary>
        public virtual List<CowToMate> GetAll(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var cows = _connection.Table<CowToMate>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList();
                foreach (var cow in cows)
                {
                    // FindWithChildren loads the animal with its related rows. An entry whose
                    // animal is not found keeps a null Animal.
                    cow.Animal = _connection.FindWithChildren<Animal>(cow.AnimalKey);
                    if (cow.Animal != null)
                    {
                        // Events reach the animal through AssociatedCow rows: the event ids linked
                        // to its key are collected, then those events are read, replacing any
                        // Events value already set.
                        var eventIds = _connection.Table<AssociatedCow>().Where(x => x.AnimalKey == cow.AnimalKey).Select(x => x.EventID).ToList();
                        cow.Animal.Events = _connection.Table<AnimalEvent>().Where(x => eventIds.Contains(x.Id)).ToList();
                    }
                }
                // Entries without an animal stay in the table but are not returned; the rest come
                // newest DateAdded first.
                return cows.Where(x => x.Animal != null).OrderByDescending(x => x.DateAdded).ToList();
            }
        }

        public virtual bool Any(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The count runs in SQL, so no rows are loaded.
                return _connection.Table<CowToMate>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).Count() > 0;
            }
        }

        public override void Add(CowToMate cowToMate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Delete below passes AnimalKey as the primary key, so adding an animal already
                // listed overwrites its entry instead of adding a second one.
                _connection.InsertOrReplace(cowToMate);
            }
        }

        /// <summary>Reads the contracts of the listed animals, for the warnings shown when they are mated.</summary>
        public virtual void AddContracts(List<CowToMate> cowsToMate)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                foreach (var cow in cowsToMate.Where(x => x.Animal != null))
                {
                    // Contracts come newest Season first. Only entries whose Animal is already set
                    // get them, so the list should come from GetAll.
                    cow.Animal.Contracts = _connection.Table<Contract>().Where(x => x.AnimalKey == cow.AnimalKey).OrderByDescending(x => x.Season).ToList();
                }
            }
        }

        /// <summary>Takes off the list the animals no longer in the herd.</summary>
        public virtual void DeleteOldCowsToMate(string animalGroupBPNumber, IEnumerable<int> animalKeysInHerd)
        {
            // Keys go into a set for quick lookups. An empty sequence removes every entry of the
            // herd.
            var keys = animalKeysInHerd.ToHashSet();
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var gone = _connection.Table<CowToMate>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Where(x => !keys.Contains(x.AnimalKey))
                    .ToList();
                // Each entry is deleted by its AnimalKey primary key, all in one transaction.
                _connection.RunInTransaction(() => gone.ForEach(x => _connection.Delete<CowToMate>(x.AnimalKey)));
            }
        }
    }
}
