/*
 * Ways a dialog can close; Success is 0, so an unset value reads as Success.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum DialogDismissedState
    {
        Success,
        Cancel,
        PartialSuccess,
        SuccessEdit,
        FailEdit,
        CancelEdit,
        Deleted,
        HoldingPenDownloadAuthorizationFailed
    }
}
