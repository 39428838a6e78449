/*
 * Defines the dry-off event: a serialised payload holding a reason and four affected-quarter
 * flags, plus an optional HealthEvent treatment held outside that payload. StatusWithTreatment
 * merges the treatment's status into the event's own, MatchesForBatchingEvents compares reason and
 * treatment details between two dry-offs, and CopyTreatmentFrom seeds a new HealthEvent from a
 * dry-off.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Utilities;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    //Doubles as the contract for a POST, a PUT (through subclassing) and a reponse
    //W.r.t subclassing note that a PUT has no other values
    //and we create it from a POST by copying data it's enough to just
    //if it's already POSTed then that's all we need
    public class DryOffEvent : AnimalEventBase<DryOffEventData>
    {
        public HealthEvent Treatment { get; set; }
        /// <summary>
        /// Passes one status, or two when a treatment is attached, to
        /// EventUtils.GetLeastActionableStatus; with Treatment null only the event's own Status is
        /// considered.
        /// </summary>
        public EventStatus StatusWithTreatment => EventUtils.GetLeastActionableStatus(
            Treatment != null ? [Status, Treatment.Status] : [Status]);

        public bool MatchesForBatchingEvents(DryOffEvent newEvent)
        {
            if (newEvent != null)
            {
                // A null newEvent gives false; otherwise the result is true only when Reason and
                // all fourteen listed treatment fields are equal. The affected-quarter flags are
                // not compared, so dry-offs that differ only in quarters still match, and two null
                // Reasons count as equal under nullable ==.
                if (Data.Reason == newEvent.Data.Reason &&
                    Treatment.Data.DiagnosisCode == newEvent.Treatment.Data.DiagnosisCode &&
                    Treatment.Data.TreatmentCode == newEvent.Treatment.Data.TreatmentCode &&
                    Treatment.Data.NumberOfDoses == newEvent.Treatment.Data.NumberOfDoses &&
                    Treatment.Data.DoseAmount == newEvent.Treatment.Data.DoseAmount &&
                    Treatment.Data.DoseUnitOfMeasure == newEvent.Treatment.Data.DoseUnitOfMeasure &&
                    Treatment.Data.IsSeparated == newEvent.Treatment.Data.IsSeparated &&
                    Treatment.Data.MilkWithholdingPeriod == newEvent.Treatment.Data.MilkWithholdingPeriod &&
                    Treatment.Data.MilkWithholdingInDays == newEvent.Treatment.Data.MilkWithholdingInDays &&
                    Treatment.Data.MeatWithholdingPeriod == newEvent.Treatment.Data.MeatWithholdingPeriod &&
                    Treatment.Data.Frequency == newEvent.Treatment.Data.Frequency &&
                    Treatment.Data.FrequencyInterval == newEvent.Treatment.Data.FrequencyInterval &&
                    Treatment.Data.ScheduledFirstDoseDate == newEvent.Treatment.Data.ScheduledFirstDoseDate &&
                    Treatment.Data.FirstDoseGiven == newEvent.Treatment.Data.FirstDoseGiven &&
                    Treatment.Data.GivenBy == newEvent.Treatment.Data.GivenBy)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a HealthRecord event with a fresh Id and takes the dates, status and group BP
        /// number from the dry-off; AssociatedAnimals starts empty and the treatment data itself is
        /// not carried over.
        /// </summary>
        public static HealthEvent CopyTreatmentFrom(DryOffEvent original)
        {
            return new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = original.CreatedDate,
                EventDate = original.EventDate,
                EventType = EventType.HealthRecord,
                Status = original.Status,
                AssociatedAnimals = [],
                AnimalGroupBPNumber = original.AnimalGroupBPNumber,
            };
        }
    }

    [DataContract]
    public class DryOffEventData
    {
        [DataMember]
        public DryOffReason? Reason { get; set; }
        [DataMember]
        public bool IsLFAffected { get; set; }
        [DataMember]
        public bool IsRFAffected { get; set; }
        [DataMember]
        public bool IsLRAffected { get; set; }
        [DataMember]
        public bool IsRRAffected { get; set; }
    }
}
