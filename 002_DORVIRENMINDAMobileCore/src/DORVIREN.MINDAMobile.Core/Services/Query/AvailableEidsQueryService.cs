/*
 * Keeps each herd's unassigned EIDs in SQLite and compares them with the herd's animals. Add turns
 * received EID records into rows tagged with the herd, and DeleteForHerd clears a herd's rows. The
 * two lookup methods flag each EID whose birth ID already belongs to an animal in the herd. They
 * check the herd's animals or its NAIT-only animals. Each method works inside a QueryServiceLocker
 * scope on the lock given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The EIDs NAIT holds for each herd that no animal has yet.</summary>
    public class AvailableEidsQueryService : QueryServiceBase<UnassignedEid>
    {
        /// <summary>
        /// Passes a null connection and a new lock object shared with no other service.
        /// </summary>
        public AvailableEidsQueryService() : base(null, new object())
        {
        }

        public AvailableEidsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual void Add(List<AvailableEidDTO> availableEids, string animalGroupBPNumber)
        {
            // A null list adds nothing and leaves the table unchanged.
            if (availableEids == null)
            {
                return;
            }

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Rows are only added. The herd's earlier rows stay until DeleteForHerd removes
                // them.
                _connection.InsertAll(availableEids.Select(x => new UnassignedEid
                {
                    AnimalGroupBPNumber = animalGroupBPNumber,
                    Eid = x.ElectronicId,
                    BirthId = x.BirthId,
                    TransmitTime = x.TransmitTime
                }));
            }
        }

        public virtual void DeleteForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Table<UnassignedEid>().Delete(x => x.AnimalGroupBPNumber == animalGroupBPNumber);
            }
        }

        public virtual bool EIDExists(string eid, string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The match needs both the herd and the exact EID string, so the same EID under
                // another herd doesn't count.
                return _connection.Table<UnassignedEid>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Eid == eid).Count() > 0;
            }
        }

        /// <summary>The herd's available EIDs; Replacement marks those whose birth ID is an animal's that already has an EID.</summary>
        public virtual List<UnassignedEidWithReplacement> GetForHerdWithReplacement(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Only animals with both an EID and a birth ID count. The birth IDs are fetched,
                // then put in a hash set for lookups in memory.
                var withEid = _connection.Table<Animal>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.EId != null && x.BirthId != null)
                    .Select(x => x.BirthId)
                    .ToList()
                    .ToHashSet();
                // Replacement is true when an unassigned EID's birth ID is in that set. For
                // example, an EID with birth ID "A1", where animal "A1" already has an EID, gets
                // true. An EID with a null birth ID always gets false. TransmitTime is not copied
                // to the result.
                return _connection.Table<UnassignedEid>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Select(x => new UnassignedEidWithReplacement
                    {
                        Eid = x.Eid,
                        BirthId = x.BirthId,
                        AnimalGroupBPNumber = x.AnimalGroupBPNumber,
                        Replacement = x.BirthId != null && withEid.Contains(x.BirthId)
                    })
                    .ToList();
            }
        }

        /// <summary>The herd's available EIDs for NAIT-only registration; Replacement marks those of an animal already registered NAIT-only.</summary>
        public virtual List<NaitOnlyUnassignedEidWithReplacement> GetNaitOnlyForHerdWithReplacement(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The herd's NAIT-only animals are matched by VisualId, and animals whose VisualId
                // is null are left out.
                var registered = _connection.Table<NaitOnlyAnimal>()
                    .Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.VisualId != null)
                    .Select(x => x.VisualId)
                    .ToList()
                    .ToHashSet();
                // Replacement is true when the unassigned EID's BirthId equals a registered
                // VisualId. A null BirthId gives false.
                return _connection.Table<UnassignedEid>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber).ToList()
                    .Select(x => new NaitOnlyUnassignedEidWithReplacement
                    {
                        Eid = x.Eid,
                        BirthId = x.BirthId,
                        AnimalGroupBPNumber = x.AnimalGroupBPNumber,
                        Replacement = x.BirthId != null && registered.Contains(x.BirthId)
                    })
                    .ToList();
            }
        }
    }
}
