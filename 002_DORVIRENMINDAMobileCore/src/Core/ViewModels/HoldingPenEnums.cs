/*
 * Dialog screens and tabs for the holding pen.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Delete and Approve each have confirm, working, success, fail and invalid-state screens; Edit
    /// has all of these but a confirm screen.
    /// </summary>
    public enum HoldingPenDialogScreen
    {
        DeleteConfirm,
        DeleteWorking,
        DeleteSuccess,
        DeleteFail,
        DeleteFailInvalidState,

        ApproveConfirm,
        ApproveWorking,
        ApproveSuccess,
        ApproveFail,
        ApproveFailInvalidState,

        EditWorking,
        EditSuccess,
        EditFail,
        EditFailInvalidState
    }

    public enum HoldingPenTab
    {
        [Description("Holding pen")]
        HoldingPen,
        [Description("Recent activity")]
        RecentActivity
    }
}
