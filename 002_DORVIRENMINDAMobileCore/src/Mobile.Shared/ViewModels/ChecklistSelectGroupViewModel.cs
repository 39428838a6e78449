/*
 * Gives the group-selection screen its checklist rules: the keys of animals already on the current
 * checklist count as added, and male animals are not excluded.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ChecklistSelectGroupViewModel : SelectGroupViewModel
    {
        public ChecklistSelectGroupViewModel(DataContext dataContext)
            : base(dataContext) 
        { }

        /// <summary>
        /// Entries flagged Deleted are skipped, so only animals still on the checklist count as
        /// added.
        /// </summary>
        protected override List<int> AlreadyAddedAnimalKeys => _session.CurrentChecklist.Animals
            .Where(x => !x.Deleted)
            .Select(x => x.AnimalKey)
            .ToList() ?? new List<int>();

        public override bool ShouldExcludeMaleAnimals => false;
    }
}
