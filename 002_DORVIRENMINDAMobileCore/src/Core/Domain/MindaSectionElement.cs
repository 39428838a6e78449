/*
 * Names elements within sections; None is 0, so it is also the value of any unset field.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum MindaSectionElement
    {
        None,
        HerdAuditNotInGroup,
        HerdAuditIdFound,
        DryOff1HealthExam,
        DryOff2HealthExam,
        DryOffEvent,
        DryOffEventSummary,
        Notes1HealthFawnSexMating,
    }
}
