using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>
    /// A list of codes MINDA keeps in categories (conditions, health products): <typeparamref name="TType"/> rows in
    /// <typeparamref name="TCategory"/> rows, replaced as a whole by the <typeparamref name="TDto"/> items MINDA sends.
    /// </summary>
    public abstract class CategorisedTypeQueryService<TType, TCategory, TDto> : QueryServiceBase<TType>
        where TType : class, new()
        where TCategory : class, new()
    {
        protected CategorisedTypeQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The categories in use, each with its types in use.</summary>
        public virtual List<TCategory> GetAll()
        {
            var categories = GetAllWithDeleted().Where(x => !IsDeleted(x)).ToList();
            categories.ForEach(x => SetTypes(x, TypesOf(x).Where(t => !IsDeleted(t)).ToList()));
            return categories;
        }

        /// <summary>Every category with every type, those no longer in use included (for reading older records).</summary>
        public virtual List<TCategory> GetAllWithDeleted()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.GetAllWithChildren<TCategory>().OrderBy(DescriptionOf).ToList();
            }
        }

        public virtual List<TType> GetAllTypes()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<TType>().ToList();
            }
        }

        public virtual string GetDescription(string code)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var type = code == null ? null : _connection.Find<TType>(code);
                return type == null ? null : DescriptionOf(type);
            }
        }

        /// <summary>Replaces the types and their categories with those given.</summary>
        public virtual void Add(List<TDto> items)
        {
            if (items == null)
            {
                return;
            }

            // Each category as the first item in it gives it.
            var categories = items.Select(CategoryOf).Where(x => x != null).GroupBy(CodeOf).Select(g => g.First()).ToList();
            var types = items.Select(TypeOf).ToList();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    _connection.DeleteAll<TType>();
                    _connection.DeleteAll<TCategory>();
                    _connection.InsertAll(categories, "OR REPLACE");
                    _connection.InsertAll(types, "OR REPLACE");
                });
            }
        }

        protected abstract string CodeOf(TCategory category);

        protected abstract string DescriptionOf(TCategory category);

        protected abstract bool IsDeleted(TCategory category);

        protected abstract List<TType> TypesOf(TCategory category);

        protected abstract void SetTypes(TCategory category, List<TType> types);

        protected abstract string DescriptionOf(TType type);

        protected abstract bool IsDeleted(TType type);

        /// <summary>The category of an item MINDA sent, null where it has none.</summary>
        protected abstract TCategory CategoryOf(TDto item);

        protected abstract TType TypeOf(TDto item);
    }
}
