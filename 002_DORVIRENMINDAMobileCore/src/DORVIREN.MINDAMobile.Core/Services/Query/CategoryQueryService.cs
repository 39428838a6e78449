/*
 * Stores the animal note categories in the local SQLite database. It reads them sorted by name,
 * looks up one name by its integer key, and swaps the whole set for a new one. Each method does
 * its database work inside a QueryServiceLocker over the lock object given at construction.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The categories of animal notes.</summary>
    public class CategoryQueryService : QueryServiceBase<AnimalNoteCategory>
    {
        public CategoryQueryService() : base(null, new object())
        {
        }

        public CategoryQueryService(SQLiteConnection connection, object notesLock) : base(connection, notesLock)
        {
        }

        public virtual List<AnimalNoteCategory> GetAll()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The ordering is part of the query, so rows come back already sorted by
                // CategoryName.
                return _connection.Table<AnimalNoteCategory>().OrderBy(x => x.CategoryName).ToList();
            }
        }

        public virtual string GetName(int categoryId)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Find by primary key returns null when no row has that id, so an unknown id
                // yields a null name instead of throwing.
                return _connection.Find<AnimalNoteCategory>(categoryId)?.CategoryName;
            }
        }

        /// <summary>Replaces the categories with those downloaded.</summary>
        public virtual void RewriteCategories(IEnumerable<AnimalNoteCategory> categories)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // The delete and the insert share one transaction, so a failing insert rolls back
                // the delete and the old categories stay. An empty sequence leaves the table
                // empty.
                _connection.RunInTransaction(() =>
                {
                    _connection.DeleteAll<AnimalNoteCategory>();
                    _connection.InsertAll(categories);
                });
            }
        }
    }
}
