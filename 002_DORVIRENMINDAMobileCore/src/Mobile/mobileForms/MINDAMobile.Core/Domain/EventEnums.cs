using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>Where a recorded event is on its way to MINDA.</summary>
    public enum EventStatus
    {
        /// <summary>Being recorded or edited on the device; not to be uploaded yet.</summary>
        EditingUnsent,
        [Description("Ready for upload")]
        ReadyForUpload,
        Uploading,
        Uploaded,
        /// <summary>Uploaded, and held by MINDA until it is approved (holding pen, temporary tags).</summary>
        Pending,
        /// <summary>A pending event being edited on the device.</summary>
        PendingEditingUnsent,
        /// <summary>An upload MINDA refused; the screens show it in red.</summary>
        Failed
    }

    /// <summary>The kind of an animal event; the value is stored as <c>AnimalEvent.EventTypeId</c>.</summary>
    public enum EventType
    {
        [Description("DIY mating")]
        DIYMating = 0,
        [Description("Observed mating")]
        NaturalMating = 1,
        Heat = 2,
        [Description("Health record")]
        HealthRecord = 3,
        Calving = 4,
        [Description("Complete health plan")]
        CompleteHealthPlan = 5,
        [Description("Add dose")]
        AddDose = 6,
        [Description("Give dose")]
        GiveDose = 7,
        [Description("Pregnancy diagnosis")]
        PregnancyDiagnosis = 8,
        [Description("Removal")]
        Removal = 9,
        [Description("Tag")]
        Tag = 10,
        [Description("BCS")]
        BodyConditionScore = 11,
        Liveweight = 12,
        [Description("NAIT movement")]
        NaitMovement = 13,
        [Description("Assign EID")]
        AssignEid = 14,
        [Description("Dry off")]
        DryOff = 15,
        [Description("Calving scoured")]
        CalvingScoured = 16,
        [Description("Calving extremely scoured")]
        CalvingExtremelyScoured = 17
    }

    /// <summary>Where adding an event from an animal's page has got to.</summary>
    public enum AddEventStatus
    {
        None,
        Create,
        CreateSuccesiveEvent,
        Delete
    }

    /// <summary>The events that can be added from an animal's page.</summary>
    public enum AddEventType
    {
        [Description("Health")]
        HealthRecord,
        [Description("Pregnancy diagnosis")]
        PregnancyDiagnosis,
        Calving,
        Mating,
        Tag,
        [Description("Dry off")]
        DryOff,
        Heat,
        [Description("Assign EID")]
        AssignEid,
        Liveweight,
        [Description("Body condition score")]
        BodyConditionScore,
        [Description("NAIT movement")]
        NaitMovement,
        [Description("Remove animal")]
        Removal
    }
}
