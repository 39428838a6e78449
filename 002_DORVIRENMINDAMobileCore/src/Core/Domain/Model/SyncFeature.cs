/*
 * Sixteen sync features with implicit values 0 to 15 in declaration order; adding a member
 * anywhere but the end renumbers those after it.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum SyncFeature
    {
        PreRemoval,
        Removal,
        A2Status,
        CustomAttributes,
        ExpectedCalfInfo,
        MoreExpectedCalfInfo,
        LiveweightBcs,
        LastSeasonLactationData,
        HerdTestPerformedInHerdMarker,
        Groups,
        SeparateExcessLactationData,
        RefactoredGroups,
        GroupsAddDatabaseId,
        NaitConstants,
        HoldingPen,
        Notes,
    }
}
