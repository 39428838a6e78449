/*
 * Approval or Deletion, labels matching names; Approval is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum SubmissionTypeEnum
    {
		[Description("Approval")]
        Approval,
		[Description("Deletion")]
        Deletion
    }
}
