using System.Collections;
using System.Linq.Expressions;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    public static class SQLiteConnectionExtensions
    {
        /// <summary>Inserts the rows, replacing those with the same primary key, in one transaction.</summary>
        public static int InsertOrReplaceAll(this SQLiteConnection connection, IEnumerable objects)
        {
            return connection.InsertAll(objects, "OR REPLACE");
        }

        /// <summary>
        /// The rows of <typeparamref name="T"/> that <paramref name="filter"/> picks for a list of the ids, asked 500 ids at
        /// a time (SQLite caps the parameters of one query).
        /// </summary>
        public static List<T> ReadForIds<T, TId>(this SQLiteConnection connection, IEnumerable<TId> ids, Func<List<TId>, Expression<Func<T, bool>>> filter)
            where T : new()
        {
            var rows = new List<T>();
            foreach (var batch in ids.Batch(500))
            {
                rows.AddRange(connection.Table<T>().Where(filter(batch.ToList())).ToList());
            }
            return rows;
        }

        /// <summary>Gives the rows of <typeparamref name="T"/> (a table with a Status column) in status <paramref name="from"/> status <paramref name="to"/>; returns how many.</summary>
        public static int ChangeStatus<T>(this SQLiteConnection connection, Enum from, Enum to)
        {
            var mapping = connection.GetMapping<T>();
            var status = mapping.FindColumnWithPropertyName("Status").Name;
            return connection.Execute($"UPDATE \"{mapping.TableName}\" SET \"{status}\" = ? WHERE \"{status}\" = ?", to, from);
        }
    }
}
