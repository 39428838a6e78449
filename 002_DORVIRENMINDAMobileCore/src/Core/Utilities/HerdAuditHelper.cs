/*
 * Reconciles a caller's list of audit animal models with the stored membership of an audit,
 * matched by the caller's delegate. Rows that are not deleted and either have a key found in the
 * lookup or have no key are kept. Models are added for kept rows with no match and removed when
 * they match no kept row. The passed list is changed in place, and a new list sorted newest first
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public static class HerdAuditHelper
    {
        public static List<HerdAuditAnimalModel> RefreshAnimals(List<HerdAuditAnimalModel> animals, HerdAuditWithMembership herdAuditReference, Dictionary<int, HerdAuditAnimalIdModel> idLookupReference, Func<HerdAuditMembership, HerdAuditAnimalModel, bool> animalsMatch)
        {
	        // Keyed rows missing from the lookup are dropped, so their models are removed below.
	        var storedSessionMembershipLinkedEids = herdAuditReference.Animals
		        .Where(x => x.AnimalKey.HasValue && idLookupReference.ContainsKey(x.AnimalKey.Value) && !x.Deleted).ToList();
	        
	        var storedSessionMembershipErrors = herdAuditReference.Animals
		        .Where(x => !x.AnimalKey.HasValue && !x.Deleted) // If there is no AnimalKey, not yet scanned an valid eid.
		        .ToList();
	        
	        var concatedSessionMembership = storedSessionMembershipLinkedEids.Concat(storedSessionMembershipErrors).ToList();
	        
	        var animalsToAdd = new List<HerdAuditAnimalModel>();

	        foreach (var animal in concatedSessionMembership)
	        {
		        if (!animals.Any(x => animalsMatch(animal, x)))
		        {
			        if (animal.AnimalKey.HasValue)
			        {
				        // This lookup cannot miss, because only keys present in the lookup were
				        // kept.
				        var animalIdModel = idLookupReference[animal.AnimalKey.Value];
				        animalsToAdd.Add(new HerdAuditAnimalModel(animalIdModel, animal));
			        }
			        else
			        {
				        animalsToAdd.Add(new HerdAuditAnimalModel(animal));
			        }
		        }
	        }
	        
	        if (animalsToAdd.Any())
	        {
		        animals.InsertRange(0, animalsToAdd);
	        }
	
	        // ToList takes a snapshot first, since removing items from the list while it is being
	        // enumerated would throw.
	        foreach (var animalModel in animals.Where(m => !concatedSessionMembership.Any(a => animalsMatch(a, m))).ToList())
	        {
		        animals.Remove(animalModel);
	        }

	        return animals.OrderByDescending(x => x.LastModifiedDate).ToList();
        }
    }
}
