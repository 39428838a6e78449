/*
 * Supplies the accessors CategorisedTypeQueryService is declared to need for TreatmentType and
 * TreatmentTypeCategory. It reads and writes a category's code, description, deleted flag and type
 * list. It also maps each ProductTypeDTO to a category and a treatment type, which share the
 * category code.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The health products (treatments) MINDA knows, in their categories.</summary>
    public class TreatmentTypeQueryService : CategorisedTypeQueryService<TreatmentType, TreatmentTypeCategory, ProductTypeDTO>
    {
        public TreatmentTypeQueryService() : base(null, new object())
        {
        }

        public TreatmentTypeQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        protected override string CodeOf(TreatmentTypeCategory category) => category.Code;

        protected override string DescriptionOf(TreatmentTypeCategory category) => category.Description;

        protected override bool IsDeleted(TreatmentTypeCategory category) => category.IsDeleted;

        protected override List<TreatmentType> TypesOf(TreatmentTypeCategory category) => category.TreatmentTypes;

        /// <summary>
        /// Replaces the category's type list with the given list.
        /// </summary>
        protected override void SetTypes(TreatmentTypeCategory category, List<TreatmentType> types) => category.TreatmentTypes = types;

        protected override string DescriptionOf(TreatmentType type) => type.Description;

        protected override bool IsDeleted(TreatmentType type) => type.IsDeleted;

        protected override TreatmentTypeCategory CategoryOf(ProductTypeDTO item)
        {
            // A product without a category yields a null category. Otherwise a new category object
            // is built for each product, so products in one category each give an object with the
            // same code.
            return item.ProductCategory == null ? null : new TreatmentTypeCategory
            {
                Code = item.ProductCategory.ProductCategoryCode,
                Description = item.ProductCategory.Description,
                IsDeleted = item.ProductCategory.IsDeleted
            };
        }

        protected override TreatmentType TypeOf(ProductTypeDTO item)
        {
            // The null-conditional read gives an uncategorised product a null CategoryCode instead
            // of throwing. For other products, the code ties the type to the category built from
            // the same DTO.
            return new TreatmentType
            {
                Code = item.ProductCode,
                Description = item.Description,
                CategoryCode = item.ProductCategory?.ProductCategoryCode,
                IsDeleted = item.IsDeleted
            };
        }
    }
}
