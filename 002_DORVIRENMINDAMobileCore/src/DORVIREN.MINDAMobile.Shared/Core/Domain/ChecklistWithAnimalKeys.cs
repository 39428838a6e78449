/*
 * Checklist plus its animals' integer keys; the checklist fields are copied, but the key list is
 * stored as passed, so later changes to it show through.
 */
using SQLite;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class ChecklistWithAnimalKeys : Checklist
	{
        public ChecklistWithAnimalKeys()
        {
        }

		public ChecklistWithAnimalKeys(Checklist checklist, List<int> animalKeys) : base(checklist)
		{
			AnimalKeys = animalKeys;
		}

        public List<int> AnimalKeys { get; set; }
    }
}
