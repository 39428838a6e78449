/*
 * Holds a username and password in memory, with calls to save, load or delete them.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    public interface ICredentialsService
    {
        string Username { get; set; }
        string Password { get; set; }
        void SaveCredentials();
        void LoadCredentials();
        void DeleteCredentials();
    }
}
