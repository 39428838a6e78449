using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// A query service over the table of <typeparamref name="T"/>: the shared connection, the lock that serialises the
    /// reads and writes of the services sharing it, and adding, saving and deleting a row.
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

        /// <summary>Adds a new row (of the table of <typeparamref name="T"/>, whatever the item's class).</summary>
        public virtual void Add(T item)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Insert(item, typeof(T));
            }
        }

        /// <summary>Saves a row already in the table.</summary>
        public virtual void Update(T item)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.Update(item, typeof(T));
            }
        }

        /// <summary>Deletes the row by its primary key.</summary>
        public virtual void Delete(T item)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var mapping = _connection.GetMapping(typeof(T));
                _connection.Delete(mapping.PK.GetValue(item), mapping);
            }
        }
    }
}
