/*
 * Carries a DIY mating event to the web service. The base constructor sets the shared event
 * fields. CopyValuesFromEvent then copies the group number, bull code and semen batch code. It
 * also converts the domain product into the EPS product's integer. MapProductToEpsProduct does
 * that conversion with an explicit case for each supported product. Any other product throws, so
 * building the DTO fails rather than sending an unmapped value.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class DIYMatingEventDTO : AnimalEventDTO
    {
        [DataMember]
        public string AnimalGroupBpNumber { get; set; }

        /// <summary>
        /// Serialized under the name "Product" while the C# name is MatingChargeType.
        /// </summary>
        [DataMember(Name = "Product")]
        public int MatingChargeType { get; set; }

        [DataMember]
        public int BullCode { get; set; }

        [DataMember]
        public string SemenBatchNumber { get; set; }

        [DataMember]
        public string SemenBatchProvider { get; set; }

        public DIYMatingEventDTO(MatingEvent animalEvent, AssociatedCow associatedCow)
            : base(animalEvent, associatedCow)
        {
            CopyValuesFromEvent(animalEvent, associatedCow);
        }

        public void CopyValuesFromEvent(MatingEvent animalEvent, AssociatedCow associatedCow)
        {

            this.AnimalGroupBpNumber = animalEvent.AnimalGroupBPNumber;
            // Reading .Value on a null bull code throws InvalidOperationException. The product on
            // the line below behaves the same way.
            this.BullCode = animalEvent.Data.BullCode.Value;
            this.SemenBatchNumber = animalEvent.Data.SemenBatchCode;
            // Example: Product.Sexed maps to EpsDiyMatingProduct.Sexed, and that enum's integer
            // value is stored.
            this.MatingChargeType = (int) MapProductToEpsProduct(animalEvent.Data.Product.Value);
        }

        public DIYMatingEventDTO()
        {
        }

        /// <summary>
        /// Converts a domain product to the EPS enum one-to-one, mostly by matching names. A2A2 is
        /// the exception and becomes A2.
        /// </summary>
        private EpsDiyMatingProduct MapProductToEpsProduct(Product product)
        {
            switch (product)
            {
                case Product.DaughterProven:
                    return EpsDiyMatingProduct.DaughterProven;
                case Product.ForwardPack:
                    return EpsDiyMatingProduct.ForwardPack;
                case Product.AlphaNominated:
                    return EpsDiyMatingProduct.AlphaNominated;
                case Product.AlphaShortGestationLength:
                    return EpsDiyMatingProduct.AlphaShortGestationLength;
                case Product.AlphaSexed:
                    return EpsDiyMatingProduct.AlphaSexed;
                case Product.AlphaCompactCalving:
                    return EpsDiyMatingProduct.AlphaCompactCalving;
                case Product.Sexed:
                    return EpsDiyMatingProduct.Sexed;
                case Product.ShortGestationLength:
                    return EpsDiyMatingProduct.ShortGestationLength;
                case Product.SireProving:
                    return EpsDiyMatingProduct.SireProving;
                case Product.NonDORVIRENProduct:
                    return EpsDiyMatingProduct.NonDORVIRENProduct;
                case Product.A2A2:
                    return EpsDiyMatingProduct.A2;
                default:
                    // Any product not listed above ends here. The message uses the product's
                    // Description text.
                    throw new Exception("DIY Mating product " + product.Description() + " cannot be mapped to EPS product");
            }
        }
    }
}
