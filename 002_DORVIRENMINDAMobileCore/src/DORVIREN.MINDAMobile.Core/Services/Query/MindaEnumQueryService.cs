/*
 * Keeps MINDA's list values in one table, told apart by their type, and runs each call under the
 * lock that was given with the connection. A list can be replaced by clearing its type with Delete
 * and then inserting the new values with Add, because Add clears nothing by itself.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>MINDA's NAIT lists: disposal methods, EID replacement reasons, production types and died types.</summary>
    public class MindaEnumQueryService : QueryServiceBase<MindaEnum>
    {
        public MindaEnumQueryService() : base(null, new object())
        {
        }

        public MindaEnumQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        public virtual List<MindaEnum> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<MindaEnum>().ToList();
            }
        }

        /// <summary>The values of a list; with <paramref name="relatedFilterValue"/>, only those going with that value of the related list.</summary>
        public virtual List<MindaEnum> GetOptionsForType(MindaEnumType type, int? relatedFilterValue = null)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The type filter runs in SQLite and the related-value filter runs in memory. With
                // no related value, every row of the type comes back. With 3, only rows whose
                // RelatedEnumFilterValues contain 3 come back. In both cases the rows are sorted
                // by Value, ascending.
                return _connection.Table<MindaEnum>().Where(x => x.Type == type).ToList()
                    .Where(x => relatedFilterValue == null || x.RelatedEnumFilterValues.Contains(relatedFilterValue.Value))
                    .OrderBy(x => x.Value)
                    .ToList();
            }
        }

        public virtual void Add(IEnumerable<MindaEnum> values)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // All values go in with one InsertAll call, whatever their type, and no earlier
                // rows are removed first.
                _connection.InsertAll(values);
            }
        }

        public virtual void Delete(MindaEnumType type)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Removes every row of this type in one statement and leaves the other lists
                // untouched.
                _connection.Table<MindaEnum>().Delete(x => x.Type == type);
            }
        }
    }
}
