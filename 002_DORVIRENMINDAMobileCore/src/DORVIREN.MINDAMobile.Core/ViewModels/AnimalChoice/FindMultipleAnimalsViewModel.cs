/*
 * Builds the animal list of an event that holds many animals, on top of the find-an-animal search
 * of its base class. Each animal found through UpdateEvent becomes an AssociatedCow appended to
 * Event.AssociatedAnimals, unless that animal key is already there. When an EID lookup came from a
 * scan, the record shows the animal's primary identifier instead of the EID. RemoveAll empties the
 * list in place.
 */
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Finds the animals of an event that holds many (removal, NAIT movement, heat, mating): each animal found
    /// is added to the event's animals, which can be removed one by one or all at once.
    /// </summary>
    public class FindMultipleAnimalsViewModel : FindAnAnimalViewModel
    {
        public FindMultipleAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// False when there is no event or no animal list, as well as when the list is empty.
        /// </summary>
        public bool HasAnimals => Event?.AssociatedAnimals?.Any() == true;

        /// <summary>
        /// Next stays available once animals are added, even with the search fields empty.
        /// </summary>
        public override bool CanNext => HasAnimals || !EmptyFields;

        public override void UpdateEvent(Animal animal)
        {
            // A duplicate animal key is ignored silently, so finding the same animal twice adds
            // one record.
            if (Event.AssociatedAnimals.Any(x => x.AnimalKey == animal.AnimalKey))
            {
                return;
            }

            var associatedCow = new AssociatedCow
            {
                Id = Guid.NewGuid(),
                EventID = Event.Id,
                AnimalKey = animal.AnimalKey,
                Scope = Scope,
                AnimalDisplayID = GetScopeIdentifier(animal),
                AnimalManagementNumber = animal.ManagementNumber?.ToString(),
                AnimalBirthId = animal.BirthId,
                AnimalAhbId = animal.AhbId,
                AnimalEid = animal.EId,
                Warnings = Event.GetAnimalWarnings(animal)
            };

            // After a scanned EID lookup, the record uses the animal's primary scope and
            // identifier. The flag is reset so the next lookup is recorded under the EID again
            // unless it is scanned too.
            if (Scope == LookupScope.Eid && EidWasScanned)
            {
                associatedCow.Scope = animal.PrimaryScope;
                associatedCow.AnimalDisplayID = animal.PrimaryIdentifier;
                EidWasScanned = false;
            }

            Event.AssociatedAnimals.Add(associatedCow);
        }

        public virtual void RemoveAll(bool isEditingUnsent = false)
        {
            Event.AssociatedAnimals.Clear();
        }

        public DialogContent RemoveAnimalDialog => new DialogContent
        {
            Title = "Remove animal",
            Message = "Are you sure you want to remove this animal?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true
        };

        public DialogContent RemoveAllAnimalsDialog => new DialogContent
        {
            Title = "Remove all animals",
            Message = "Are you sure you want to remove all the animals?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true
        };
    }
}
