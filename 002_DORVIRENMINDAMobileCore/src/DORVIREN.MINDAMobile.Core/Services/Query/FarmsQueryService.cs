/*
 * Reads and writes the Farm table, and reports whether a farm has any Paddock rows. Access is kept
 * as a HasAccess flag on each farm rather than by removing rows. ClearFarmsAccess sets the flag to
 * false for every farm, and UpdateFarm saves each farm again, so after a download GetAllAccessible
 * returns only the farms that were written back with HasAccess set. Every call runs inside a
 * QueryServiceLocker on the shared _lock.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The farms (for pasture) the user has, or had, access to.</summary>
    public class FarmsQueryService : QueryServiceBase<Farm>
    {
        /// <summary>
        /// Passes a null connection and a lock object that no other service shares.
        /// </summary>
        public FarmsQueryService() : base(null, new object())
        {
        }

        public FarmsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual Farm Get(int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Looks the farm up by primary key and returns null when no row has it.
                return _connection.Find<Farm>(farmId);
            }
        }

        public virtual List<Farm> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<Farm>().ToList();
            }
        }

        public virtual List<Farm> GetAllAccessible()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<Farm>().Where(x => x.HasAccess).ToList();
            }
        }

        /// <summary>Marks every farm inaccessible before the farms the user has now are downloaded.</summary>
        public virtual void ClearFarmsAccess()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // No WHERE clause, so every stored farm loses access, and GetAllAccessible returns
                // nothing until farms are saved again.
                _connection.Execute($"UPDATE {nameof(Farm)} SET {nameof(Farm.HasAccess)} = ?", false);
            }
        }

        /// <summary>Saves the farm, new or changed.</summary>
        public virtual void UpdateFarm(Farm farm)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // InsertOrReplace writes over a farm with the same key, so saving again replaces
                // the whole row, HasAccess included.
                _connection.InsertOrReplace(farm);
            }
        }

        public virtual bool PaddocksExistForFarm(int farmId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Counts the Paddock rows with this FarmId; a farm with no stored paddocks gives
                // false.
                return _connection.Table<Paddock>().Where(x => x.FarmId == farmId).Count() > 0;
            }
        }
    }
}
