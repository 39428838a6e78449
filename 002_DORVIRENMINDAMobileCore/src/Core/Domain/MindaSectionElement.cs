namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum MindaSectionElement
    {
        None,
        HerdAuditNotInGroup,
        HerdAuditIdFound,
    }
}
