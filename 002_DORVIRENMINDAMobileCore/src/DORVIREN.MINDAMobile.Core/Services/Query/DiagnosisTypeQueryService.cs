using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
    /// <summary>The conditions (diagnoses) MINDA knows, in their categories.</summary>
    public class DiagnosisTypeQueryService : QueryServiceBase<DiagnosisType>
    {
        public DiagnosisTypeQueryService() : base(null, new object())
        {
        }

        public DiagnosisTypeQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
        {
        }

        /// <summary>The categories in use, each with its conditions in use.</summary>
        public virtual List<DiagnosisTypeCategory> GetAll()
        {
            var categories = GetAllWithDeleted().Where(x => !x.IsDeleted).ToList();
            categories.ForEach(x => x.DiagnosisTypes = x.DiagnosisTypes.Where(t => !t.IsDeleted).ToList());
            return categories;
        }

        /// <summary>Every category with every condition, those no longer in use included (for reading older records).</summary>
        public virtual List<DiagnosisTypeCategory> GetAllWithDeleted()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.GetAllWithChildren<DiagnosisTypeCategory>().OrderBy(x => x.Description).ToList();
            }
        }

        public virtual List<DiagnosisType> GetAllTypes()
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return _connection.Table<DiagnosisType>().ToList();
            }
        }

        public virtual string GetDescription(string code)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                return code == null ? null : _connection.Find<DiagnosisType>(code)?.Description;
            }
        }

        /// <summary>Replaces the conditions and their categories with those given.</summary>
        public virtual void Add(List<ConditionTypeDTO> conditionTypes)
        {
            if (conditionTypes == null)
            {
                return;
            }

            var categories = conditionTypes.Where(x => x.ConditionCategory != null)
                .GroupBy(x => x.ConditionCategory.ConditionCategoryCode)
                .Select(g => new DiagnosisTypeCategory
                {
                    Code = g.Key,
                    Description = g.First().ConditionCategory.Description,
                    IsDeleted = g.First().ConditionCategory.IsDeleted
                })
                .ToList();
            var types = conditionTypes.Select(x => new DiagnosisType
            {
                Code = x.ConditionCode,
                Description = x.Description,
                CategoryCode = x.ConditionCategory?.ConditionCategoryCode,
                IsDeleted = x.IsDeleted
            }).ToList();

            using (new QueryServiceLocker(_lock, ToString()))
            {
                _connection.RunInTransaction(() =>
                {
                    _connection.DeleteAll<DiagnosisType>();
                    _connection.DeleteAll<DiagnosisTypeCategory>();
                    _connection.InsertAll(categories, "OR REPLACE");
                    _connection.InsertAll(types, "OR REPLACE");
                });
            }
        }
    }
}
