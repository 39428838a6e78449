using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The animals of a new checklist: added one by one (or from a group) after the checklist is named.
    /// </summary>
    public class CreateChecklistAnimalsViewModel : GenericChecklistAnimalsViewModel
    {
        public CreateChecklistAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override void UpdateChecklistFromDownload()
        {
            LoadAnimals(false, true);
        }

        public override void FinishChecklist()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Checklist created: number of animals", Animals.Count.ToString());

            _dataContext.Checklists.SaveChecklist(Checklist.Id, _session.CurrentHerd.AnimalGroupBPNumber, aqm.UserID, ChecklistStatus.ReadyForUpload);

            ClearChecklistFromSession();
        }
    }
}
