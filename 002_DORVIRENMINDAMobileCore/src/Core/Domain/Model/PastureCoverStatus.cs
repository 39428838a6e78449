/*
 * Upload states fixed at 0 to 2; Uploaded, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum PastureCoverStatus
    {
        Uploaded = 0,
        Uploading = 1,
        Pending = 2
    }
}
