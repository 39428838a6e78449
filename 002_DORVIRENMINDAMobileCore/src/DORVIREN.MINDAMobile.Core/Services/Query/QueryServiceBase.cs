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
        private static TableMapping.Column[] _columns;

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

        /// <summary>
        /// A row read as <typeparamref name="T"/> as the class of its kind: itself where it is one already, else a new one
        /// with its column values (relations, not being columns, are the caller's to carry over).
        /// </summary>
        protected static TKind AsKind<TKind>(T row) where TKind : T, new()
        {
            if (row is TKind typed)
            {
                return typed;
            }

            var copy = new TKind();
            foreach (var column in _columns ??= new TableMapping(typeof(T)).Columns)
            {
                column.SetValue(copy, column.GetValue(row));
            }
            return copy;
        }
    }
}
