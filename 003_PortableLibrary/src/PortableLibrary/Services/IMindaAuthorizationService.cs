/*
 * Contract for signing in with or without explicit credentials, signing out, and obtaining an
 * access token.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    public interface IMindaAuthorizationService
    {
        bool SignIn();

        bool SignIn(string username, string password);
        void SignOut();

        string GetAccessToken();
        bool IsAuthenticated { get; }
    }
}
