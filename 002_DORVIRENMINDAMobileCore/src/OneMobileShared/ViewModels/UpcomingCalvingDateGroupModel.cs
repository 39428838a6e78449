using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The animals of the calving schedule due on one date.</summary>
    public class UpcomingCalvingDateGroupModel
    {
        public DateTime Date { get; set; }

        public string DateDisplay => Date.ToLocalTime().GetDateTheWayEliLikesIt();

        public List<UpcomingCalvingAnimal> Animals { get; set; } = new List<UpcomingCalvingAnimal>();
    }

    /// <summary>An animal of the calving schedule: due on its group's date, and whether it has calved.</summary>
    public class UpcomingCalvingAnimal
    {
        public UpcomingCalvingAnimal(int animalKey, string animalIdentifier, bool calved, bool isDueDateBasedOnAgedPregnancyDiagnosis)
        {
            AnimalKey = animalKey;
            AnimalIdentifier = animalIdentifier;
            Calved = calved;
            IsDueDateBasedOnAgedPregnancyDiagnosis = isDueDateBasedOnAgedPregnancyDiagnosis;
        }

        public int AnimalKey { get; }

        public string AnimalIdentifier { get; }

        public bool Calved { get; }

        public bool IsDueDateBasedOnAgedPregnancyDiagnosis { get; }
    }
}
