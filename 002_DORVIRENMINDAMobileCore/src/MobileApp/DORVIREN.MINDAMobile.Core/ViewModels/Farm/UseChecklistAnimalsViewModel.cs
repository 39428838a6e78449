using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The checklist in use on the farm: its animals are checked off (by tapping or scanning) and the checklist saved or completed.
    /// </summary>
    public class UseChecklistAnimalsViewModel : GenericViewChecklistAnimalsViewModel
    {
        public UseChecklistAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override string Title => "To do";

        public override string DoneText => "Save";

        public override void UpdateUseChecklistFromDownload()
        {
            LoadAnimals(false, true);
        }
    }
}
