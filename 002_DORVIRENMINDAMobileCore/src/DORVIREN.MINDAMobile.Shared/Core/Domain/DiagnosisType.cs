/*
 * SQLite-mapped diagnosis type keyed by its string code, linked to DiagnosisTypeCategory through
 * CategoryCode, with a deleted flag kept on the row.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class DiagnosisType
    {
        [PrimaryKey]
        public string Code { get; set; }
        public string Description { get; set; }
        [ForeignKey(typeof(DiagnosisTypeCategory))]
        public string CategoryCode { get; set; }
        public bool IsDeleted { get; set; }
    }
}
