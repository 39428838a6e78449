/*
 * Fetches the signed-in user's herd list from the MINDA web API and turns it into herd DTOs sorted
 * by name. GetUserHerds() asks the authorization service for a token, sends an authenticated GET
 * through the OAuth2 client, then hands the raw JSON text to the string overload. That overload
 * can also parse text obtained elsewhere. Empty text, whitespace, the known no-access reply or a
 * missing herd list all give an empty list rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.WebService.DTO;
using Newtonsoft.Json;

namespace DORVIREN.MINDASuite.Core.WebService
{
    public class MindaAPIService : IMindaAPIService
    {
        protected OAuth2Client _oAuth2Client;

        protected IMindaAuthorizationService _mindaAuthorizationService;

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "MindaAPIService");

        public MindaAPIService(OAuth2Client oAuth2Client, IMindaAuthorizationService mindaAuthorizationService)
        {
            _oAuth2Client = oAuth2Client;
            _mindaAuthorizationService = mindaAuthorizationService;
        }

        public string GetUserHerdsJSON()
        {
            LogHelper.Verbose(TAG, "Getting Herds");
            var token = _mindaAuthorizationService.GetAccessToken();
            // The version segment is fixed at "0", so the path ends in
            // /services/AnimalGroupIdentity/v0/userherds.
            string uri = string.Format("{0}/services/AnimalGroupIdentity/v{1}/userherds", AppConstants.MINDA_API_URL, "0");
            return _oAuth2Client.GetRequest(uri, token);
        }

        public IEnumerable<HerdDTO> GetUserHerds()
        {
            var jsonString = GetUserHerdsJSON();
            return GetUserHerds(jsonString);
        }

        public IEnumerable<HerdDTO> GetUserHerds(string jsonString)
        {
            // The no-access reply is matched by exact text, so any other wording would go on to
            // the JSON parser.
            if (string.IsNullOrWhiteSpace(jsonString) ||
                (jsonString == "204 NoContent - User does not have access to any herds"))
            {
                return new List<HerdDTO>();
            }

            var response = JsonConvert.DeserializeObject<UserHerdsResponse>(jsonString);     
            LogHelper.Verbose(TAG, "Got {0} Herds", response.Herds != null ? response.Herds.Count : 0);
            if (response.Herds == null) {
                return new List<HerdDTO>();
            }            
            // ToList materialises the sorted herds, so callers get a fixed snapshot rather than a
            // deferred query.
            return response.Herds.OrderBy(x => x.Name).ToList();
        }

    }
}
