/*
 * Holds event type names as string constants, grouped by a leading prefix: 22 values start with
 * "ITOperations.", one with "EventProcessing." and three with "Activity.". Being const, each value
 * is copied at compile time into every assembly that reads it, so changing one needs those
 * assemblies rebuilt.
 */
namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public static class HoldingPenResponseConstants
    {
        public const string AddDose = "ITOperations.Treatment.AddDoseEvent";
        /// <summary>
        /// This value ends in "AssignEid" without the "Event" suffix its ITOperations neighbours
        /// carry, so these strings cannot be built by appending "Event".
        /// </summary>
        public const string AssignEid = "ITOperations.AnimalIdentity.AssignEid";
        public const string BodyConditionScore = "ITOperations.Condition.BodyConditionScoreEvent";
        public const string Calving = "ITOperations.Calving.CalvingEvent";
        public const string CompleteHealthRecord = "ITOperations.Treatment.CompleteHealthRecordEvent";
        public const string DiyMating = "ITOperations.Mating.DiyMatingEvent";
        public const string DryOff = "ITOperations.MilkProduction.DryOffEvent";
        public const string GiveDose = "ITOperations.Treatment.GiveDoseEvent";
        /// <summary>
        /// The constant is GroupMove but its text names SetMoveEvent under AnimalSet; search by the
        /// string when tracing it.
        /// </summary>
        public const string GroupMove = "ITOperations.AnimalSet.SetMoveEvent";
        public const string HealthRecord = "ITOperations.Treatment.HealthRecordEvent";
        public const string Heat = "ITOperations.Mating.HeatEvent";
        public const string LiveWeight = "ITOperations.Condition.LiveWeightEvent";
        public const string ModifyHealthRecord = "ITOperations.Treatment.ModifyHealthRecordEvent";
        public const string NaitMovement = "ITOperations.AnimalCompliance.NaitMovementEvent";
        public const string Name = "EventProcessing.NameEvent";

        public const string NaturalMating = "ITOperations.Mating.NaturalMatingEvent";
        public const string PregnancyDiagnosis = "ITOperations.Mating.PregnancyDiagnosisEvent";
        public const string Purchase = "ITOperations.AnimalGroupMembership.PurchaseEvent";
        public const string RemoveAnimal = "ITOperations.AnimalGroupMembership.RemoveAnimalEvent";
        public const string Tag = "ITOperations.AnimalIdentity.TagEvent";
        /// <summary>
        /// The constant is NaitOnlyRegister while its text says NaitOnlyRegistrationEvent.
        /// </summary>
        public const string NaitOnlyRegister = "ITOperations.AnimalCompliance.NaitOnlyRegistrationEvent";
        public const string NaitOnlyRemoval = "ITOperations.AnimalCompliance.NaitOnlyRemovalEvent";
        public const string NaitOnlyFeederCalf = "ITOperations.AnimalCompliance.NaitOnlyFeederCalfEvent";

        public const string ObservedNaturalMating = "Activity.ObservedNaturalMating";
        public const string StartRunWithBull = "Activity.StartRunWithBull";
        public const string EndRunWithBull = "Activity.EndRunWithBull";
    }
}
