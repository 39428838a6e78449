/*
 * Each row is one health product whose CategoryCode points at a TreatmentTypeCategory; that
 * category's cascading list reads, inserts and deletes the product with it.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A health product (treatment) MINDA knows.</summary>
    public class TreatmentType
    {
        [PrimaryKey]
        public string Code { get; set; }
        public string Description { get; set; }
        [ForeignKey(typeof(TreatmentTypeCategory))]
        public string CategoryCode { get; set; }
        public bool IsDeleted { get; set; }
    }
}
