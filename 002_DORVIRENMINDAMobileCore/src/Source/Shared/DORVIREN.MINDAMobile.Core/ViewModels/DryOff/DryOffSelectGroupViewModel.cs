/*
 * Supplies the dry-off group-selection screen with the animal keys already in the session's
 * current event batch. It also tells the base selection logic to leave male animals out.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DryOffSelectGroupViewModel : SelectGroupViewModel
    {
        public DryOffSelectGroupViewModel(DataContext dataContext) : base(dataContext)
        {
        }

        protected override List<int> AlreadyAddedAnimalKeys
        {
            get
            {
                // Null when there is no current batch or no event list. An event can carry several
                // animals, so SelectMany flattens them all; duplicate keys are kept.
                return _session.CurrentEventBatch?.Events?
                        .SelectMany(e => e.AssociatedAnimals)
                        .Select(x => x.AnimalKey).ToList();
            }
        }

        public override bool ShouldExcludeMaleAnimals => true;
    }
}
