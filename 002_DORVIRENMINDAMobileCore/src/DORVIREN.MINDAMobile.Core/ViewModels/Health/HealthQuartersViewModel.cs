using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The quarters step of a health treatment. The bootstrapper registers it; in this app the quarters are set
    /// through <see cref="HealthBatchViewModel.UpdateQuarters"/> from the animal and summary screens, so it adds nothing
    /// to its base.
    /// </summary>
    public class HealthQuartersViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        public HealthQuartersViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }
    }
}
