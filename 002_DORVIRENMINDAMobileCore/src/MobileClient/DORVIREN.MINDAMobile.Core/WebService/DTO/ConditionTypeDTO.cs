/*
 * Holds condition types and their categories as received from the service. ConditionTypeDTO uses
 * default reference equality. ConditionCategoryDTO compares by value, so categories from separate
 * deserializations can be matched or grouped.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ConditionTypeDTO
    {
        [DataMember]
        public string ConditionCode { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
        [DataMember]
        public ConditionCategoryDTO ConditionCategory { get; set; }
    }

    [DataContract]
    public class ConditionCategoryDTO
    {
        [DataMember]
        public string ConditionCategoryCode { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Two categories are equal only when code, description and deleted flag all match. A null
        /// or non-category argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var category = obj as ConditionCategoryDTO;

            if (category == null)
            {
                return false;
            }

            var ccodeEqual = this.ConditionCategoryCode == category.ConditionCategoryCode;
            var descriptionEqual = this.Description == category.Description;
            var deleteEqual = this.IsDeleted == category.IsDeleted;

            return ccodeEqual && descriptionEqual && deleteEqual;
        }

        public override int GetHashCode()
        {
            // Hashes the code alone. This stays consistent with Equals, because equal objects
            // share a code. The code must be non-null, since GetHashCode is called on it directly.
            return this.ConditionCategoryCode.GetHashCode();
        }
    }
}
