/*
 * Product category from the web service, with value equality over code, description and deleted
 * flag.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ProductCategoryDTO
    {
        [DataMember]
        public string ProductCategoryCode { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is not ProductCategoryDTO o)
            {
                return false;
            }

            return ProductCategoryCode == o.ProductCategoryCode
                    && Description == o.Description && IsDeleted == o.IsDeleted;
        }

        /// <summary>
        /// Hashes only the code. This agrees with Equals because equal categories always share a
        /// code, but categories that differ only in description or flag share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ProductCategoryCode.GetHashCode();
        }
    }
}
