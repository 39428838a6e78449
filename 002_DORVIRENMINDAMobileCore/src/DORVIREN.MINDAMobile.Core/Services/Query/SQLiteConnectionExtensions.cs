using System.Collections;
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
    }
}
