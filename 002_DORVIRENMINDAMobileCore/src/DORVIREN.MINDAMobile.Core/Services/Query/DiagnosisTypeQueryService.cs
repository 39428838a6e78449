/*
 * Supplies the diagnosis part of a shared categorised-type query service by telling the base class
 * how to read and write each category's code, description, deleted flag and list of diagnosis
 * types. It also tells the base how to turn a downloaded ConditionTypeDTO into a category and a
 * type. All storage and querying live in CategorisedTypeQueryService, which calls these overrides.
 * The parameterless constructor passes a null connection and a fresh lock object of its own.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The conditions (diagnoses) MINDA knows, in their categories.</summary>
    public class DiagnosisTypeQueryService : CategorisedTypeQueryService<DiagnosisType, DiagnosisTypeCategory, ConditionTypeDTO>
    {
        /// <summary>
        /// Passes a null connection and a lock object that no other service shares.
        /// </summary>
        public DiagnosisTypeQueryService() : base(null, new object())
        {
        }

        public DiagnosisTypeQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        protected override string CodeOf(DiagnosisTypeCategory category) => category.Code;

        protected override string DescriptionOf(DiagnosisTypeCategory category) => category.Description;

        protected override bool IsDeleted(DiagnosisTypeCategory category) => category.IsDeleted;

        protected override List<DiagnosisType> TypesOf(DiagnosisTypeCategory category) => category.DiagnosisTypes;

        protected override void SetTypes(DiagnosisTypeCategory category, List<DiagnosisType> types) => category.DiagnosisTypes = types;

        protected override string DescriptionOf(DiagnosisType type) => type.Description;

        protected override bool IsDeleted(DiagnosisType type) => type.IsDeleted;

        protected override DiagnosisTypeCategory CategoryOf(ConditionTypeDTO item)
        {
            // A DTO without a ConditionCategory gives a null category rather than an empty one.
            return item.ConditionCategory == null ? null : new DiagnosisTypeCategory
            {
                Code = item.ConditionCategory.ConditionCategoryCode,
                Description = item.ConditionCategory.Description,
                IsDeleted = item.ConditionCategory.IsDeleted
            };
        }

        protected override DiagnosisType TypeOf(ConditionTypeDTO item)
        {
            // The type's CategoryCode ties it to its category by code, and it is null when the DTO
            // has no category.
            return new DiagnosisType
            {
                Code = item.ConditionCode,
                Description = item.Description,
                CategoryCode = item.ConditionCategory?.ConditionCategoryCode,
                IsDeleted = item.IsDeleted
            };
        }
    }
}
