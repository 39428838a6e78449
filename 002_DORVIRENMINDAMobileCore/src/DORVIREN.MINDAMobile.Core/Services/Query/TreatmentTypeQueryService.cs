using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The health products (treatments) MINDA knows, in their categories.</summary>
    public class TreatmentTypeQueryService : QueryServiceBase<TreatmentType>
    {
        public TreatmentTypeQueryService() : base(null, new object())
        {
        }

        public TreatmentTypeQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The categories in use, each with its products in use.</summary>
        public virtual List<TreatmentTypeCategory> GetAll()
        {
            var categories = GetAllWithDeleted().Where(x => !x.IsDeleted).ToList();
            categories.ForEach(x => x.TreatmentTypes = x.TreatmentTypes.Where(t => !t.IsDeleted).ToList());
            return categories;
        }

        /// <summary>Every category with every product, those no longer in use included (for reading older records).</summary>
        public virtual List<TreatmentTypeCategory> GetAllWithDeleted()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.GetAllWithChildren<TreatmentTypeCategory>().OrderBy(x => x.Description).ToList();
            }
        }

        public virtual List<TreatmentType> GetAllTypes()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<TreatmentType>().ToList();
            }
        }

        public virtual string GetDescription(string code)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return code == null ? null : _connection.Find<TreatmentType>(code)?.Description;
            }
        }

        /// <summary>Replaces the products and their categories with those given.</summary>
        public virtual void Add(List<ProductTypeDTO> productTypes)
        {
            if (productTypes == null)
            {
                return;
            }

            var categories = productTypes.Where(x => x.ProductCategory != null)
                .GroupBy(x => x.ProductCategory.ProductCategoryCode)
                .Select(g => new TreatmentTypeCategory
                {
                    Code = g.Key,
                    Description = g.First().ProductCategory.Description,
                    IsDeleted = g.First().ProductCategory.IsDeleted
                })
                .ToList();
            var types = productTypes.Select(x => new TreatmentType
            {
                Code = x.ProductCode,
                Description = x.Description,
                CategoryCode = x.ProductCategory?.ProductCategoryCode,
                IsDeleted = x.IsDeleted
            }).ToList();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    _connection.DeleteAll<TreatmentType>();
                    _connection.DeleteAll<TreatmentTypeCategory>();
                    _connection.InsertAll(categories, "OR REPLACE");
                    _connection.InsertAll(types, "OR REPLACE");
                });
            }
        }
    }
}
