/*
 * Holds each herd's NAIT details row, keyed by the herd number, together with the herd's NAIT
 * location rows. GetForHerd reads them back through the SQLiteNetExtensions child loading. Add
 * swaps the herd's saved details for a downloaded copy in a single transaction, holding the lock
 * that came with the connection.
 */
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>Each herd's NAIT enrolment, own location and favourite locations.</summary>
    public class NaitDetailsQueryService : QueryServiceBase<NaitDetails>
    {
        public NaitDetailsQueryService() : base(null, new object())
        {
        }

        public NaitDetailsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The herd's NAIT details with its locations, or null when the herd has never been synced with them.</summary>
        public virtual NaitDetails GetForHerd(string animalGroupBPNumber)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // FindWithChildren looks the row up by its primary key, the herd number, and then
                // fills in the related children. It returns null when no row has that key.
                return _connection.FindWithChildren<NaitDetails>(animalGroupBPNumber);
            }
        }

        /// <summary>Replaces the herd's NAIT details with those downloaded.</summary>
        public virtual void Add(NaitDetailsDTO naitDetailsDTO, string animalGroupBPNumber)
        {
            // A missing download leaves what is saved as it is, rather than wiping the herd's
            // details.
            if (naitDetailsDTO == null)
            {
                return;
            }

            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The delete, the replace and the inserts run in one transaction. If any step
                // fails, the herd keeps its old details and locations instead of ending up with
                // half of each.
                _connection.RunInTransaction(() =>
                {
                    // Old locations are cleared first, so favourites that were dropped on the
                    // server do not stay behind alongside the new ones.
                    _connection.Table<NaitLocation>().Delete(x => x.AnimalGroupBPNumber == animalGroupBPNumber);
                    _connection.InsertOrReplace(new NaitDetails
                    {
                        AnimalGroupBPNumber = animalGroupBPNumber,
                        Enrolled = naitDetailsDTO.Enrolled,
                        DefaultNaitLocation = naitDetailsDTO.DefaultNaitLocation
                    });
                    // A null location list is treated as empty. The herd then ends up with details
                    // but no locations. Each location is stamped with this herd's number.
                    _connection.InsertAll((naitDetailsDTO.NaitLocations ?? new()).Select(x => new NaitLocation
                    {
                        AnimalGroupBPNumber = animalGroupBPNumber,
                        NaitLocationNumber = x.NaitLocationNumber,
                        FriendlyName = x.FriendlyName
                    }));
                });
            }
        }
    }
}
