using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class ChecklistWithAnimalModels : Checklist
    {
        public ChecklistWithAnimalModels()
        {
        }

        public ChecklistWithAnimalModels(Checklist checklist, List<ChecklistAnimalModel> animals) : base(checklist)
        {
            Animals = animals.ToList();
        }
        
        /// <summary>
        /// The filtered and sorted animals in the checklist in their current index order
        /// </summary>
        public List<ChecklistAnimalModel> Animals { get; set; }
        
        /// <summary>
        /// Animal keys will ALWAYS reflect the SORTED and FILTERED order of the Animals list
        /// </summary>
        public List<int> AnimalKeys => Animals?.Select(x => x.AnimalKey).ToList() ?? new List<int>();
        
        public void SetAnimals(List<ChecklistAnimalModel> animals)
        {
            Animals = animals.ToList();
        }
    }
}
