using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// A query service over the table of <typeparamref name="T"/>: the shared connection and the lock that serialises the
    /// reads and writes of the services sharing it.
    /// </summary>
    public abstract class QueryServiceBase<T>
    {
        protected readonly SQLiteConnection _connection;
        protected readonly object _lock;

        protected QueryServiceBase(SQLiteConnection connection, object contextLock)
        {
            _connection = connection;
            _lock = contextLock;
        }
    }
}
