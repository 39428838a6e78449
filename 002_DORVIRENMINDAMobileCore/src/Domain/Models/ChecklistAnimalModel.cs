/*
 * Carries an animal's identifiers alongside its checklist membership for the checklist screens.
 * ChecklistAnimalIdViewModel copies the ids from either an AnimalWithIds or an Animal.
 * ChecklistAnimalModel then joins such ids, or an AnimalWithIds directly, to a ChecklistMembership
 * that goes to the base constructor. ChecklistModel wraps a Checklist with the counts of its
 * animals and of those checked.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>An animal's identifiers, kept for the animals of the checklist in use.</summary>
    public class ChecklistAnimalIdViewModel
    {
        public int AnimalKey { get; set; }
        public string BirthId { get; set; }
        public string EId { get; set; }
        public string AhbId { get; set; }
        public string PrimaryIdentifier { get; set; }

        public ChecklistAnimalIdViewModel()
        {
        }

        public ChecklistAnimalIdViewModel(AnimalWithIds animal)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            PrimaryIdentifier = animal.PrimaryIdentifier;
        }

        public ChecklistAnimalIdViewModel(Animal animal)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            // From an Animal the primary identifier is its management number as text, and a null
            // management number leaves PrimaryIdentifier null.
            PrimaryIdentifier = animal.ManagementNumber?.ToString();
        }
    }

    /// <summary>An animal of a checklist: its membership with the animal's identifiers.</summary>
    public class ChecklistAnimalModel : ChecklistMembership
    {
        public string BirthId { get; set; }
        public string EId { get; set; }
        public string AhbId { get; set; }
        public string PrimaryIdentifier { get; set; }

        /// <summary>
        /// The first non-null of BirthId, AhbId and EId, in that order; for example, with BirthId
        /// null and AhbId "A1" it gives "A1". It is null when all three are null.
        /// </summary>
        public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;

        public ChecklistAnimalModel(ChecklistAnimalIdViewModel animal, ChecklistMembership membership) : base(membership)
        {
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            PrimaryIdentifier = animal.PrimaryIdentifier;
        }

        public ChecklistAnimalModel(AnimalWithIds animal, ChecklistMembership membership) : base(membership)
        {
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            PrimaryIdentifier = animal.PrimaryIdentifier;
        }
    }

    /// <summary>A checklist listed on the checklists page with how many of its animals are checked.</summary>
    public class ChecklistModel : Checklist
    {
        /// <summary>
        /// The checklist goes to the base constructor, and both counts come from the caller rather
        /// than from the checklist's memberships.
        /// </summary>
        public ChecklistModel(Checklist checklist, int animalCount, int checkedCount) : base(checklist)
        {
            AnimalCount = animalCount;
            CheckedCount = checkedCount;
        }

        public int AnimalCount { get; set; }
        public int CheckedCount { get; set; }
    }
}
