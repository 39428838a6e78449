using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>An event holding many animals (removal, NAIT movement, mating) takes the ticked animals of a group as its own.</summary>
    public class MultipleSelectGroupAnimalsViewModel : EventSelectGroupAnimalsViewModel
    {
        public MultipleSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override List<int> AlreadyAddedAnimalKeys => _session.CurrentEvent?.AssociatedAnimals.Select(a => a.AnimalKey).ToList() ?? new List<int>();

        protected override bool ShouldExcludeMaleAnimals => _session.CurrentEventType == EventType.DIYMating || _session.CurrentEventType == EventType.NaturalMating;

        protected override void RemoveAnimalKeyFromEvent(int animalKey)
        {
            _session.CurrentEvent.AssociatedAnimals.RemoveAll(a => a.AnimalKey == animalKey);
        }

        public void AddSelectedAnimals()
        {
            var animalEvent = _session.CurrentEvent;
            var animals = _dataContext.Animals.GetWithIds(SelectedAnimals.Select(x => x.AnimalKey));
            animalEvent.AssociatedAnimals.AddRange(animals.Select(animal => new AssociatedCow(animal) { Id = Guid.NewGuid(), EventID = animalEvent.Id }));
        }
    }

    /// <summary>A removal's animals chosen from a group.</summary>
    public class RemovalSelectGroupAnimalsViewModel : MultipleSelectGroupAnimalsViewModel
    {
        public RemovalSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }
    }

    /// <summary>A NAIT movement's animals chosen from a group.</summary>
    public class NaitMovementSelectGroupAnimalsViewModel : MultipleSelectGroupAnimalsViewModel
    {
        public NaitMovementSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }
    }

    /// <summary>A mating's cows chosen from a group (male animals are listed apart and cannot be added).</summary>
    public class MatingSelectGroupAnimalsViewModel : MultipleSelectGroupAnimalsViewModel
    {
        public MatingSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }
    }
}
