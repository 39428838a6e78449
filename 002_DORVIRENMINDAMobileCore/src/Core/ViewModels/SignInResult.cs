/*
 * Sign-in outcomes; Success is 0, so an unset result reads as Success.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum SignInResult
    {
        Success,
        InvalidCredentials,
        NoHerdsOrFarms,
        Error,
    }
}
