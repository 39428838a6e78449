using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The log kept in the database; it has its own lock so logging never waits on the data.</summary>
    public class LoggingQueryService : QueryServiceBase<LogMessage>
    {
        public LoggingQueryService() : base(null, new object())
        {
        }

        public LoggingQueryService(SQLiteConnection connection, object logLock) : base(connection, logLock)
        {
        }
    }
}
