/*
 * Group selection for adding animals to the session's current event: animals already on it are
 * reported by key, or null when there is no current event, and males are excluded for DIY or
 * natural mating.
 */
using System.Linq;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class MultipleSelectGroupViewModel : SelectGroupViewModel
  {
    public MultipleSelectGroupViewModel(DataContext dataContext) : base(dataContext)
    {

    }

    protected override List<int> AlreadyAddedAnimalKeys => _session.CurrentEvent?.AssociatedAnimals.Select(a => a.AnimalKey).ToList();

    public override bool ShouldExcludeMaleAnimals => _session.CurrentEventType == EventType.DIYMating || _session.CurrentEventType == EventType.NaturalMating;
  }
}
