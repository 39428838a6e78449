using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The assistance step of a calving: how much help the dam needed.</summary>
    public class AssistanceViewModel : CalvingStepViewModel
    {
        public AssistanceViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void Update(AssistanceLevel assistanceLevel)
        {
            Event.Data.AssistanceLevel = assistanceLevel;
        }
    }
}
