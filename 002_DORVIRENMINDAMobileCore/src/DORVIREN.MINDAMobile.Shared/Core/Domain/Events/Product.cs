/*
 * Converts EpsDiyMatingProduct values into the app's Product enum and tests whether a product
 * falls in the Alpha range. The mapping pairs members with the same name, except A2, which maps to
 * A2A2. Any other value is logged as an error and returns null, so callers must handle a null
 * product.
 */
using System;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public static class ProductExtensions
    {
        public static Product? MapEpsProductToProduct(EpsDiyMatingProduct product)
        {
            switch (product)
            {
                case EpsDiyMatingProduct.DaughterProven:
                    return Product.DaughterProven;
                case EpsDiyMatingProduct.ForwardPack:
                    return Product.ForwardPack;
                case EpsDiyMatingProduct.AlphaNominated:
                    return Product.AlphaNominated;
                case EpsDiyMatingProduct.AlphaShortGestationLength:
                    return Product.AlphaShortGestationLength;
                case EpsDiyMatingProduct.AlphaSexed:
                    return Product.AlphaSexed;
                case EpsDiyMatingProduct.AlphaCompactCalving:
                    return Product.AlphaCompactCalving;
                case EpsDiyMatingProduct.Sexed:
                    return Product.Sexed;
                case EpsDiyMatingProduct.ShortGestationLength:
                    return Product.ShortGestationLength;
                case EpsDiyMatingProduct.SireProving:
                    return Product.SireProving;
                case EpsDiyMatingProduct.NonDORVIRENProduct:
                    return Product.NonDORVIRENProduct;
                case EpsDiyMatingProduct.A2:
                    return Product.A2A2;
                default:
                    // Unlisted values are logged rather than thrown, leaving the caller to deal
                    // with the null result.
                    LogHelper.Error("MapEpsProductToProduct", new Exception("EPS DIY Mating product " + product.Description() + " cannot be mapped to app product"));
                    return null;
            }
        }

        /// <summary>
        /// Depends on the enum's declared numeric order: true for any Product whose value lies
        /// between AlphaNominated and AlphaSexed inclusive. A null product makes both lifted
        /// comparisons false, so it returns false.
        /// </summary>
        public static bool IsAlpha(this Product? p)
        {
            return (p >= Product.AlphaNominated && p <= Product.AlphaSexed);
        }

        /// <summary>
        /// Forwards to the nullable overload so both share one range check.
        /// </summary>
        public static bool IsAlpha(this Product p)
        {
            return ((Product?)p).IsAlpha();
        }
    }
}
