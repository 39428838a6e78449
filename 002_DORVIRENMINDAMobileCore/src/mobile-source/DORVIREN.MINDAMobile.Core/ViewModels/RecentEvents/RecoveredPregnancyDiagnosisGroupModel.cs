/*
 * Extends a pregnancy diagnosis group with the batch ids it was recovered from.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class RecoveredPregnancyDiagnosisGroupModel : RecentPregnancyDiagnosisGroupModel
{
    public RecoveredPregnancyDiagnosisGroupModel(IEnumerable<PregnancyDiagnosisEvent> animalEvents, Guid[] batchIds) : base(animalEvents)
    {
        BatchIds = batchIds;
    }

    public Guid[] BatchIds { get; set; }
}
