using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The session an older version of the app saved in the database.</summary>
    public class SavedSessionQueryService : QueryServiceBase<SavedSession>
    {
        public SavedSessionQueryService() : base(null, new object())
        {
        }

        public SavedSessionQueryService(SQLiteConnection connection, object sessionLock) : base(connection, sessionLock)
        {
        }

        /// <summary>The last session saved, or null.</summary>
        public virtual SavedSession Get()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<SavedSession>().OrderByDescending(x => x.Id).FirstOrDefault();
            }
        }
    }
}
