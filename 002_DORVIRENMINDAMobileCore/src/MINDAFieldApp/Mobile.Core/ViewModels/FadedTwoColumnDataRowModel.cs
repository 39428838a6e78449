/*
 * Two-column row subtype that adds no members, so only its type sets it apart from the base row.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class FadedTwoColumnDataRowModel : TwoColumnDataRowModel
    {
        public FadedTwoColumnDataRowModel() : base()
        {
        }


    }
}
