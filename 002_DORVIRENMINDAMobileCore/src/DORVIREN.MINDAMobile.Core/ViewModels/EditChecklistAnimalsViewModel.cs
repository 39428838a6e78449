/*
 * Drives the edit mode of the checklist animals screen on top of GenericChecklistAnimalsViewModel,
 * which supplies Animals, OriginalAnimals, the session and the data context. Each way out first
 * records to the troubleshooting service how many animals differ between the current and original
 * lists. It then restores the stored snapshot (DiscardChanges), reloads that snapshot from the
 * database (SaveChecklistState), or saves the checklist and folds the changes into the snapshot
 * (FinishChecklist). The session's OriginalChecklist is the shared state these paths read or
 * replace.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using System.Linq;
using static DORVIREN.MINDAMobile.Core.Domain.Checklist;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// This class implements the ViewModel for the checklist animals screen
    /// </summary>
    public class EditChecklistAnimalsViewModel : GenericChecklistAnimalsViewModel
    {
        /// <summary>
        /// Text for a yes/no dialog asking whether to save the checklist changes, with Save as the
        /// positive choice.
        /// </summary>
        public readonly DialogContent SaveBeforeEditNameDialog = new DialogContent { Title = "Save changes", Message = "Do you want to save the changes made to the checklist?", PositiveButtonText = "Save", NegativeButtonText = "Cancel" };

        /// <summary>
        /// Initializes a new instance of the <see cref="EditChecklistAnimalsViewModel"/> class.
        /// </summary>
        /// <param name="dataContext">An instance of <see cref="DataContext"/> containing the models used by this ViewModel.</param>
        public EditChecklistAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override string Title
        {
            get
            {
                return "Edit";
            }
        }

        public override string DoneText
        {
            get
            {
                return "Done";
            }
        }

        public override bool ShowCheckMarks
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// After a download updates the checklist, the animal list is reloaded through the base
        /// class.
        /// </summary>
        public override void UpdateChecklistFromDownload()
        {
            LoadAnimals(false, true);
        }

        /// <summary>
        /// With justBack set, logging is skipped but the checklist is still restored. When
        /// OriginalAnimals is null nothing is restored and a change count of 0 is logged.
        /// </summary>
        public void DiscardChanges(bool justBack = false)
        {
            if (OriginalAnimals != null)
            {
                if (!justBack)
                {
                    // ChecklistAnimalComparer decides which animals match. The logged value is
                    // added plus removed, so 2 added and 1 removed logs "3".
                    var animalsRemoved = OriginalAnimals.Except(Animals, new ChecklistAnimalComparer()).ToList();
                    var animalsAdded = Animals.Except(OriginalAnimals, new ChecklistAnimalComparer()).ToList();
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                   "Checklist edit discarded: number of changes made",
                   (animalsAdded.Count() + animalsRemoved.Count()).ToString());
                }
                DiscardEditChecklist();
            }
            else
            {
                // There are no changes made to checklist so log 0
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                    "Checklist edit discarded",
                    "0");


            }
        }

        private void DiscardEditChecklist()
        {
            // Without a current checklist there is nothing to restore, so the session is left as
            // it is.
            if (_session.CurrentChecklist != null)
            {
                // The stored snapshot is handed back to the data layer for this checklist and herd
                // group. The session checklist is then rebuilt from the database copy, using
                // OriginalAnimals as its membership.
                _dataContext.Checklists.DiscardEditedChecklist(_session.CurrentChecklist.Id,
                                                               _session.OriginalChecklist,
                                                               _session.CurrentHerd.AnimalGroupBPNumber);
                _session.CurrentChecklist = new ChecklistWithChecklistMembership(_dataContext.Checklists.GetChecklistById(_session.CurrentChecklist.Id), OriginalAnimals);
            }
        }

        public void SaveChecklistState()
        {
            // These counts use the animals' default equality, not ChecklistAnimalComparer.
            var animalsRemoved = OriginalAnimals.Except(Animals).Count();
            var animalsAdded = Animals.Except(OriginalAnimals).Count();

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                "Checklist name edit clicked: number of changes made",
               (animalsAdded + animalsRemoved).ToString());

            // The snapshot is replaced with the database state, so a later discard returns to this
            // point rather than the earlier one.
            _session.OriginalChecklist = LoadOriginalChecklistFromDatabase(_session.CurrentChecklist);
        }

        public override void FinishChecklist()
        { 
                // The change count is logged even when ShouldSaveChecklist is false. In that case
                // nothing is saved and the snapshot is unchanged.
                var animalsRemoved = OriginalAnimals.Except(Animals, new ChecklistAnimalComparer()).ToList();
                var animalsAdded = Animals.Except(OriginalAnimals, new ChecklistAnimalComparer()).ToList();
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists,
                "Checklist edited: number of changes made",
                (animalsAdded.Count() + animalsRemoved.Count()).ToString());

           if (ShouldSaveChecklist)
            {
                // The checklist is saved with Editing status. The snapshot then drops the removed
                // animals and adds the new ones, so a later discard keeps what was saved.
                _dataContext.Checklists.SaveChecklist(Checklist.Id, _session.CurrentHerd.AnimalGroupBPNumber, aqm.UserID, Domain.ChecklistStatus.Editing);
                // Update OriginalChecklist to reflect the new state of checklist.
                _session.OriginalChecklist.Animals = _session.OriginalChecklist.Animals.Except(animalsRemoved).Union(animalsAdded).ToList();
            }
            
           
        }
    }
}
