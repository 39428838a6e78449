/*
 * IMindaAPIService implementation that answers from fixed data without any network call. Signing
 * in always succeeds and saves a fixed username and password through the credentials service.
 * Signing out deletes the stored credentials, and the herd list is a single hard-coded entry.
 */
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.WebService.DTO;

namespace DORVIREN.MINDASuite.Core.WebService
{
    public class DummyMindaAPIService : IMindaAPIService
    {
        private ICredentialsService _credentialsService;
        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "DummyAPI");

        public DummyMindaAPIService(ICredentialsService credentialsService)
        {
            LogHelper.Info(TAG, "USING DUMMY API");
            _credentialsService = credentialsService;

            // Stored credentials are loaded as soon as the service is built.
            _credentialsService.LoadCredentials();
        }

        /// <summary>
        /// The arguments are ignored; the fixed values are saved and true is returned whatever was
        /// typed.
        /// </summary>
        public bool SignIn(string username, string password)
        {
            _credentialsService.Username = "MACCAS";
            _credentialsService.Password = "password123";
            _credentialsService.SaveCredentials();

            return true;
        }

        public void SignOut()
        {
            _credentialsService.DeleteCredentials();
        }

        public IEnumerable<HerdDTO> GetUserHerds()
        {
            // A new one-item list is built on each call.
            return new List<HerdDTO>
                {
                    new HerdDTO {
                            Name = "HURRRRD",
                            AnimalGroupBPNumber = "123456",
                            CustomerName = "Mr and Mrs Ol\' McDonald"
                        }
                };
        }

        public bool SignIn()
        {
            // Forwards the same fixed values that the two-argument overload saves anyway.
            return SignIn("MACCAS", "password123");
        }
    }
}
