/*
 * Group upload outcome codes, with PartialSuccess between full success and failure.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum GroupUploadedResponseCode
{
    Success,
    PartialSuccess,
    Fail
}
