/*
 * Data contract for a product type on the web service, with its code, description, deleted flag
 * and category, each serialized as a data member.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ProductTypeDTO
    {
        [DataMember]
        public string ProductCode { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
        [DataMember]
        public ProductCategoryDTO ProductCategory { get; set; }
    }
}
