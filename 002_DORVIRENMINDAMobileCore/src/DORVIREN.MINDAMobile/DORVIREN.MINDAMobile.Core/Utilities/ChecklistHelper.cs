/*
 * Reconciles an in-memory list of checklist animal models with the session checklist's membership.
 * It adds members missing from the list, removes list entries no longer in the membership, and
 * syncs the checked state. The list passed in is changed in place and also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
	public static class ChecklistHelper
	{
		public static List<ChecklistAnimalModel> RefreshAnimals(List<ChecklistAnimalModel> animals, ChecklistWithChecklistMembership checklistReference, Dictionary<int, ChecklistAnimalIdViewModel> idLookupReference, Func<ChecklistMembership, ChecklistAnimalModel, bool> animalsMatch)
        {
            // Only members that are not deleted and whose key has a lookup entry count. Any list
            // entry matching none of them is removed below.
            var sessionMembership = checklistReference.Animals.Where(x => idLookupReference.ContainsKey(x.AnimalKey) && !x.Deleted).ToList();

            var newAnimals = new List<ChecklistAnimalModel>();
            foreach (var animal in sessionMembership)
            {
                if(!animals.Any(x => animalsMatch(animal, x)))
                {
                    var mediaAnimal = idLookupReference[animal.AnimalKey];
                    newAnimals.Add(new ChecklistAnimalModel(mediaAnimal,  animal));
                }

            }

            if (newAnimals.Any())
            {
                // Need to add them in the correct place
                animals.InsertRange(0, newAnimals.OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList());
            }

            // ToList takes a snapshot, so removing items does not change the sequence being
            // enumerated.
            foreach (var deleted in animals.Where(m => !sessionMembership.Any(a => animalsMatch(a, m))).ToList())
            {
                animals.Remove(deleted);
            }
            
            foreach (var animal in animals)
            {
                // This searches all membership entries, including deleted ones. First throws if
                // none has the animal's key.
                var checkState = checklistReference.Animals.First(x => x.AnimalKey == animal.AnimalKey).Checked;
                if (checkState != animal.Checked)
                {
                    animal.Checked = !animal.Checked;
                }
            }

            return animals;
        }
	}
}
