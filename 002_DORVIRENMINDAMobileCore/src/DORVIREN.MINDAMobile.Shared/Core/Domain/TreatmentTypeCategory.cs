/*
 * Groups health products under a category keyed by Code; its TreatmentType children are joined by
 * their CategoryCode.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class TreatmentTypeCategory
    {
        [PrimaryKey]
        public string Code { get; set; }
        public string Description { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// The list has no initial value, so it stays null until the category is read with its
        /// children.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<TreatmentType> TreatmentTypes { get; set; }
    }
}
