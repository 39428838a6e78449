/*
 * Date step of a calving. It reuses EnterEventDateViewModel unchanged apart from its title.
 */
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The date step of a calving.</summary>
    public class CalvingDateViewModel : EnterEventDateViewModel
    {
        public CalvingDateViewModel(DataContext dataContext) : base(dataContext)
        {
        }

        public override string Title => "Calving date";
    }
}
