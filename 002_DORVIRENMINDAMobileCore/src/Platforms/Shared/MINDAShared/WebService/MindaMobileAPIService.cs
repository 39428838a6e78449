/*
 * Talks to the REST API for herd and animal records. Each public method gets a bearer token from
 * GetAccessTokenAsync, builds a URL from an EndPoints property, sends JSON through the injected
 * OAuth2Client and maps the reply to DTOs, a bool or a HoldingPenUploadResponse. Tokens, expiry,
 * credentials and user identity live in the shared ApplicationSettings: SignInAsync and
 * SaveAuthorizationState fill them and SignOut clears them, so a sign-in must come before any
 * other call. Uploads count only one expected status as success and turn WebException into return
 * values, reading error bodies for known server messages. Methods that issue a GET catch nothing.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Linq;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using System.ComponentModel.DataAnnotations;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.WebService
{
    public class MindaMobileAPIService : IMindaMobileAPIService
    {
        /// <summary>
        /// Passed as the timeout argument to the heavier GET downloads: herd details, animals,
        /// lookup lists, notes and activities. GetPendingEventsAsync, GetPaddocksAsync and
        /// GetPermissionsAsync use the two-argument GetRequestAsync overload instead, so they get
        /// whatever timeout that overload applies.
        /// </summary>
        private const int HERD_DOWNLOAD_TIMEOUT_SECONDS = 180;
        /// <summary>
        /// Server error texts matched against WebException response bodies. DoesEventAlreadyExist
        /// and DoesNaitOnlyEventAlreadyExist match this one with EndsWith, and the WasEvent...
        /// helpers match the next three with Contains. If the server's wording changes by one
        /// character, the match fails and the caller gets the generic failure instead of the
        /// specific outcome.
        /// </summary>
        private const string ALREADY_EXISTS_RESPONSE_MESSAGE_SUFFIX = "already exists. Please supply a version if editing.";
        private const string NOT_IN_APPROVABLE_STATE_RESPONSE_MESSAGE_SUFFIX = "Event is not in a approvable state.";
        private const string NOT_IN_DELETABLE_STATE_RESPONSE_MESSAGE_SUFFIX = "Event is not in a deletable state.";
        private const string EVENT_VERSION_ERROR_RESPONSE_MESSAGE_SUFFIX = "Event version does not match the latest version for event";

        /// <summary>
        /// Used for query-string timestamps after ToUniversalTime, so the trailing Z agrees with
        /// the UTC value. T and Z are not .NET custom format specifiers and are copied literally,
        /// and fff adds three fractional-second digits. The result reads as year-month-day, T,
        /// hours:minutes:seconds, a dot, milliseconds and Z.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";

        /// <summary>
        /// The HTTP layer for every request. This class only picks URLs, serializes bodies and
        /// interprets the status codes and bodies the client hands back.
        /// </summary>
        readonly OAuth2Client _oAuth2Client;
        /// <summary>
        /// Holds all session state this class uses: the tokens and expiry read by
        /// GetAccessTokenAsync, the credentials compared by SignInAsync, and the user and selection
        /// fields that SignOut resets. The class keeps no copy of these values.
        /// </summary>
        readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Prefix for log entries. Some methods log under nameof(...) or their own literal tag
        /// instead, so searching the logs by this prefix alone misses those entries.
        /// </summary>
        readonly string TAG = $"{MobileAppConstants.TAG} MindaMobileAPIService";

        /// <summary>
        /// Stores the client and the settings in readonly fields. Every method reads and writes
        /// session state only through these two objects.
        /// </summary>
        public MindaMobileAPIService(OAuth2Client oAuthClient, ApplicationSettings settings, IUserAgentService userAgentService)
        {           
            _oAuth2Client = oAuthClient;
            _applicationSettings = settings;
        }

        /// <summary>
        /// Static properties that build each URL on every read from the base URLs in
        /// MobileAppConstants. Many contain the literal path segment animalGroupBPNumber, which
        /// callers swap for the herd number with string.Replace, an ordinal, case-sensitive
        /// replacement. GetPendingEvents and GetPaddocks instead end in a slash, and the caller
        /// appends the id.
        /// </summary>
        public struct EndPoints
        {
            /// <summary>
            /// Built on the token-service base URL rather than the API one. SignInAsync sends the
            /// username-and-password request here, and GetAccessTokenAsync sends the refresh
            /// request here too.
            /// </summary>
            public static string AuthTokenEndPointUri { get { return string.Format("{0}/oauth/token", MobileAppConstants.MINDA_STS_URL); } }
            public static string GetPermissions { get { return string.Format("{0}/services/ITOperations.Mobile/v2/permissions", MobileAppConstants.MINDA_API_URL); } }
            public static string GetGroupsDetails { get { return string.Format("{0}/services/itoperations.mobile/v3/herds/animalGroupBPNumber/groupsdetails", MobileAppConstants.MINDA_API_URL); } }
            public static string GetNaitDetails { get { return string.Format("{0}/services/itoperations.mobile/v3/herds/animalGroupBPNumber/naitdetails", MobileAppConstants.MINDA_API_URL); } }
            public static string GetAvailableIdentifiers { get { return string.Format("{0}/services/itoperations.mobile/v3/herds/animalGroupBPNumber/availableidentifiers", MobileAppConstants.MINDA_API_URL); } }
            /// <summary>
            /// Carries two extra placeholders, &lt;afterKey&gt; and &lt;count&gt;, which
            /// GetHerdAnimalsAsync replaces. With afterKey 0 and count 500 the query becomes
            /// ?afterKey=0&amp;count=500. A URL read without those replacements still contains the
            /// angle-bracket text.
            /// </summary>
            public static string GetAnimals { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/animals/?afterKey=<afterKey>&count=<count>", MobileAppConstants.MINDA_API_URL); } }
            public static string GetNAITOnlyAnimals { get { return $"{MobileAppConstants.MINDA_API_URL}/services/animalcompliance/v0/CurrentNaitOnlyAnimals/animalGroupBPNumber"; } }
            public static string GetPaddocks { get { return string.Format("{0}/services/pasture/v0/paddocks/", MobileAppConstants.MINDA_API_URL); } }
            public static string GetPendingEvents { get { return string.Format("{0}/Services/ITOperations.EventProcessing/v0/pendingevents/", MobileAppConstants.MINDA_API_URL); } }
            public static string GetProducts { get { return string.Format("{0}/Services/Treatment/v1/products", MobileAppConstants.MINDA_API_URL); } }
            public static string GetConditions { get { return string.Format("{0}/Services/Treatment/v1/conditions", MobileAppConstants.MINDA_API_URL); } }
            public static string GetRemovalReasons { get { return string.Format("{0}/Services/animalgroupmembership/v0/removalreasons/C", MobileAppConstants.MINDA_API_URL); } }
            public static string GetHoldingPenEvents { get { return string.Format("{0}/services/ITOperations.Mobile/v5/herds/animalGroupBPNumber/events", MobileAppConstants.MINDA_API_URL); } }
            public static string GetAnimalDisposalMethods { get { return string.Format("{0}/Services/AnimalCompliance/v0/NaitEventConstants/AnimalDisposalMethods", MobileAppConstants.MINDA_API_URL); } }
            public static string GetEidReplacementReasons { get { return string.Format("{0}/Services/AnimalCompliance/v0/NaitEventConstants/NaitReplacementReasons", MobileAppConstants.MINDA_API_URL); } }
            public static string GetProductionTypes { get { return string.Format("{0}/Services/AnimalCompliance/v0/NaitEventConstants/ProductionTypes", MobileAppConstants.MINDA_API_URL); } }
            public static string GetDiedTypes { get { return string.Format("{0}/Services/AnimalCompliance/v0/NaitEventConstants/DiedTypes", MobileAppConstants.MINDA_API_URL); } }

            public static string GetChecklistsDetails { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/checklists/", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// Already carries a query string (resolveName=true). Any text appended to this URL
            /// would land inside that query rather than in the path.
            /// </summary>
            public static string PutGroup { get { return string.Format("{0}/services/itoperations.mobile/v3/herds/animalGroupBPNumber/groups?resolveName=true", MobileAppConstants.MINDA_API_URL); } }
            /// <summary>
            /// PutChecklist and PutChecklists are the same URL. PutChecklistAsync wraps a single
            /// checklist in a list, so through this class the endpoint receives a JSON array either
            /// way.
            /// </summary>
            public static string PutChecklist { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/checklists/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutChecklists { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/checklists/", MobileAppConstants.MINDA_API_URL); } }

            public static string PutPastureCoverEvent { get { return string.Format("{0}/Services/pasture/v0/event/pasturecover/", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// These event URLs end in a slash. When one is passed to PutEventAsync, EditEventAsync
            /// or the NaitOnly single-event methods, EventId.ToString() becomes the last path
            /// segment, e.g. .../events/calvings/ followed by the id. PutEventsAsync sends its
            /// batch to the URL exactly as given.
            /// </summary>
            public static string PutCalvingEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/calvings/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutNaturalMatingEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/observednaturalmatings/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutDIYMatingEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/diymatings/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutHeatEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/heats/", MobileAppConstants.MINDA_API_URL); } }
            public static string EnrolAnimalInHealthPlanEvent { get { return string.Format("{0}/services/itoperations.mobile/v0/eventprocessing/herds/animalGroupBPNumber/events/healthrecord/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutCompleteHealthPlan { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/completehealthrecord/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutAddDose { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/adddose/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutGiveDoseEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/givedose/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutPregnancyDiagnosisEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/pregnancydiagnosis/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutRemovalEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/removeanimal/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutTagEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/tag/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutBodyConditionScoreEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/bodyconditionscore/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutLiveweightEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/liveweight/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutNaitMovementEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/naitmovements/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutAssignEidEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/assigneid/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutDryOffEvent { get { return string.Format("{0}/Services/eventprocessing/v0/herds/animalGroupBPNumber/events/dryoffs/", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// Has no trailing slash. GetTemporaryTagsAsync downloads from it, while the put and
            /// delete methods for tags take their URL from the caller.
            /// </summary>
            public static string TemporaryTags { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/temptags", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// Has no herd placeholder. GetNotificationsAsync posts a list of requests here and
            /// reads the body only from a 200 reply.
            /// </summary>
            public static string Notifications { get { return string.Format("{0}/services/itoperations.mobile/v5/notifications", MobileAppConstants.MINDA_API_URL); } }
            /// <summary>
            /// Used with ApproveEventsAsync, this URL receives a PUT whose body is a JSON array of
            /// event Guids. DeleteEvents below takes the same kind of array, but through
            /// DeleteRequestAsync, so there the ids travel in a DELETE body.
            /// </summary>
            public static string ApproveEvents { get { return string.Format("{0}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/approvals/", MobileAppConstants.MINDA_API_URL); } }

            public static string DeleteEvents { get { return string.Format("{0}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/delete/", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// Spelled animalGroupBpNumber with a lower-case p, unlike the other herd URLs.
            /// GetAnimalNotesAsync replaces that exact casing. Because string.Replace is
            /// case-sensitive, a replacement using the usual spelling would leave the placeholder
            /// in the URL.
            /// </summary>
            public static string PutAnimalNotes { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBpNumber/animalnotes", MobileAppConstants.MINDA_API_URL); } }
            public static string GetAnimalNotes { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBpNumber/animalnotes", MobileAppConstants.MINDA_API_URL); } }
            public static string DeleteAnimalNotes { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBpNumber/animalnotes", MobileAppConstants.MINDA_API_URL); } }
            public static string GetAnimalNoteCategory { get { return string.Format("{0}/services/itoperations.mobile/v4/animalnotecategories", MobileAppConstants.MINDA_API_URL); } }

            /// <summary>
            /// PutHerdAudit and PutHerdAudits are one URL, and so is each singular and plural
            /// NaitOnly pair below.
            /// </summary>
            public static string PutHerdAudit { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/herdaudits/", MobileAppConstants.MINDA_API_URL); } }
            public static string PutHerdAudits { get { return string.Format("{0}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/herdaudits/", MobileAppConstants.MINDA_API_URL); } }

            public static string PutNaitOnlyRegistration { get { return $"{MobileAppConstants.MINDA_API_URL}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/animalCompliance/naitOnlyRegistrationEvent/"; } }
            public static string PutNaitOnlyRegistrations { get { return $"{MobileAppConstants.MINDA_API_URL}/services/itoperations.mobile/v4/herds/animalGroupBPNumber/animalCompliance/naitOnlyRegistrationEvent/"; } }
            public static string PutNaitOnlyRemoval { get { return $"{MobileAppConstants.MINDA_API_URL}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/NaitOnlyRemoval/"; } }
            public static string PutNaitOnlyRemovals { get { return $"{MobileAppConstants.MINDA_API_URL}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/NaitOnlyRemoval/"; } }
            public static string PutNaitOnlyFeederCalf { get { return $"{MobileAppConstants.MINDA_API_URL}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/NaitOnlyFeederCalf/"; } }
            public static string PutNaitOnlyFeederCalves { get { return $"{MobileAppConstants.MINDA_API_URL}/services/eventprocessing/v0/herds/animalGroupBPNumber/events/NaitOnlyFeederCalf/"; } }

            /// <summary>
            /// Built by plain concatenation. GetRecentActivitiesAsync and
            /// GetRecentActivityUsersAsync add a ?query after replacing the herd number, and
            /// GetRecentActivityEvents is posted a list of Guid strings.
            /// </summary>
            public static string GetRecentActivities { get { return MobileAppConstants.MINDA_API_URL + "/services/itoperations.mobile/v4/herds/animalGroupBPNumber/activities"; } }
            public static string GetRecentActivityEvents { get { return MobileAppConstants.MINDA_API_URL + "/services/itoperations.mobile/v4/herds/animalGroupBPNumber/activities/eventData"; } }
            public static string GetRecentActivityUsers { get { return MobileAppConstants.MINDA_API_URL + "/services/mindaweb/v0/herds/animalGroupBPNumber/Activities/users"; } }
            /// <summary>
            /// Has no herd placeholder: GetRecentActivityHistoricAnimalsAsync posts HistoricAnimal
            /// items straight to this URL.
            /// </summary>
            public static string PostAnimalManagementNumber { get { return MobileAppConstants.MINDA_API_URL + "/services/animalidentity/v1/animalsmanagnumbydate"; } }
        }

        /// <summary>
        /// Appends the herd number to the slash-ended URL and sums Count over EventSummaries, e.g.
        /// summaries with counts 3 and 5 give 8. Null, not 0, means the body was empty or was
        /// exactly the server's no-pending-events text. Any other text goes to JsonConvert, and a
        /// parse error reaches the caller.
        /// </summary>
        public async Task<int?> GetPendingEventsAsync(string animalGroupBPNumber)
        {
            string accessToken = await GetAccessTokenAsync();     
            var results = await _oAuth2Client.GetRequestAsync(EndPoints.GetPendingEvents + animalGroupBPNumber, accessToken);
            LogHelper.Verbose(TAG, results);

            // The 204 text is compared exactly, so any change in the server's wording sends it to
            // the deserializer instead of returning null.
            if (string.IsNullOrEmpty(results) || results == "204 NoContent - There are no pending events in this herd")
                return null;

            return JsonConvert.DeserializeObject<PendingEventCountDTO>(results).EventSummaries.Sum(x => x.Count);
        }

        /// <summary>
        /// One of several herd downloads with the same shape: replace the placeholder, GET with the
        /// long timeout, then deserialize. There is no try block, so network and JSON errors
        /// propagate to the caller.
        /// </summary>
        public async Task<GroupsDetailsDTO> GetGroupsDetailsAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetGroupsDetailsAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetGroupsDetails.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<GroupsDetailsDTO>(result);
        }

        /// <summary>
        /// Same shape as GetGroupsDetailsAsync, deserialized into ChecklistDetailsDTO.
        /// </summary>
        public async Task<ChecklistDetailsDTO> GetChecklistsDetailsAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetChecklistsDetailsAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetChecklistsDetails.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<ChecklistDetailsDTO>(result);
        }

        /// <summary>
        /// Unlike the other herd downloads, this endpoint's reply is read as a bare JSON array, so
        /// it deserializes straight into a List rather than a wrapper DTO.
        /// </summary>
        public async Task<List<NaitOnlyAnimalDTO>> GetNaitOnlyAnimalsAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetNaitOnlyAnimalsAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetNAITOnlyAnimals.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<List<NaitOnlyAnimalDTO>>(result);
        }

        public async Task<NaitDetailsDTO> GetNaitDetailsAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetNaitDetailsAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetNaitDetails.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<NaitDetailsDTO>(result);
        }

        /// <summary>
        /// Same placeholder-GET-deserialize shape. Like the others, it returns whatever JsonConvert
        /// produces without null checks.
        /// </summary>
        public async Task<AvailableIdentifiersDTO> GetAvailableIdentifiersAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetAvailableIdentifiersAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetAvailableIdentifiers.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<AvailableIdentifiersDTO>(result);
        }

        /// <summary>
        /// Fills all three placeholders before the GET. afterKey and count are formatted with
        /// int.ToString, so 500 becomes the literal digits 500 in the query. How afterKey moves
        /// between pages is left to the caller and to the PagedAnimalsDTO contents.
        /// </summary>
        public async Task<PagedAnimalsDTO> GetHerdAnimalsAsync(string animalGroupBPNumber, int afterKey, int count)
        {
            LogHelper.Verbose(TAG, "GetAnimals");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetAnimals
                                                                      .Replace("animalGroupBPNumber", animalGroupBPNumber)
                                                                      .Replace("<afterKey>", afterKey.ToString())
                                                                      .Replace("<count>", count.ToString()), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<PagedAnimalsDTO>(result);
        }

        /// <summary>
        /// Appends farmId to the slash-ended URL, so farm 12 gives .../paddocks/12. An empty or
        /// whitespace body, the exact no-access 204 text, or a reply whose Paddocks is null each
        /// give an empty list rather than null.
        /// </summary>
        public async Task<List<PaddockDTO>> GetPaddocksAsync(int farmId)
        {
            LogHelper.Verbose(TAG, "Getting paddocks");
            var accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetPaddocks + farmId.ToString(), accessToken);
            LogHelper.Verbose(TAG, result);

            if (string.IsNullOrWhiteSpace(result) || result == "204 NoContent - User does not have access to any paddocks")
                return new List<PaddockDTO>();
            else
            {
                var paddocksResponse = JsonConvert.DeserializeObject<PaddocksResponse>(result);
                return paddocksResponse.Paddocks != null ? paddocksResponse.Paddocks.ToList() : new List<PaddockDTO>();
            }
        }

        /// <summary>
        /// On an empty body or the exact no-farms text, returns a response with empty Farms and
        /// Herds lists, so callers can iterate them. Otherwise it returns the deserialized object
        /// as it is, where Farms may be null; the log line counts that as 0.
        /// </summary>
        public async Task<UserPermissionsResponse> GetPermissionsAsync()
        {
            LogHelper.Verbose(TAG, "GetPermissions");

            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetPermissions, accessToken);
            LogHelper.Verbose(TAG, result);

            if (string.IsNullOrWhiteSpace(result) || result == "204 NoContent - User does not have access to any farms")
                return new UserPermissionsResponse { Farms = new List<FarmDTO>(), Herds = new List<HerdDTO>() };
            else
            {
                var farmsResponse = JsonConvert.DeserializeObject<UserPermissionsResponse>(result);
                LogHelper.Verbose(TAG, "Got {0} Farms", farmsResponse.Farms != null ? farmsResponse.Farms.Count : 0);

                return farmsResponse;
            }
        }

        /// <summary>
        /// Reuses the credentials stored by an earlier successful sign-in. When both are stored,
        /// the overload below sees them equal to its arguments and returns true without any network
        /// request. When none are stored, the null values go to the token endpoint.
        /// </summary>
        public async Task<bool> SignInAsync()
        {
            return await SignInAsync(_applicationSettings.Username, _applicationSettings.Password);
        }

        /// <summary>
        /// Returns true at once when the given pair equals non-empty stored credentials, so no
        /// token is requested or refreshed in that case. Otherwise it sends the username and
        /// password to the token endpoint. A null AuthorizationState means failure and leaves the
        /// settings untouched.
        /// </summary>
        public async Task<bool> SignInAsync(string username, string password)
        {
            if (!string.IsNullOrEmpty(_applicationSettings.Username) && _applicationSettings.Username == username
                && !string.IsNullOrEmpty(_applicationSettings.Password) && _applicationSettings.Password == password)
                return true;

            AuthorizationState authState = await _oAuth2Client.RequestAccessTokenAsync(username,
                                                            password,
                                                            EndPoints.AuthTokenEndPointUri);

            if (authState == null)
                return false;

            LogHelper.Info(TAG, "Access token received");

            // Credentials are saved only after a non-null token result, so a failed attempt keeps
            // the previous credentials. SaveAuthorizationState then stores the tokens that
            // GetAccessTokenAsync will hand out.
            _applicationSettings.Username = username;
            _applicationSettings.Password = password;

            SaveAuthorizationState(authState);            

            return true;
        }

        /// <summary>
        /// Clears tokens, credentials, identity and the herd and farm selection, sets expiry to
        /// DateTime.MinValue and returns the section to Lookup. With AccessToken null, every later
        /// call through GetAccessTokenAsync throws until SignInAsync runs again. Because Username
        /// and Password are cleared too, the shortcut in SignInAsync cannot match and a real
        /// sign-in is required.
        /// </summary>
        public void SignOut()
        {
            _applicationSettings.AccessToken = null;
            _applicationSettings.RefreshToken = null;
            _applicationSettings.TokenExpiryDate = DateTime.MinValue;
            _applicationSettings.UserID = null;
            _applicationSettings.Username = null;
            _applicationSettings.Password = null;
            _applicationSettings.UserDisplayName = null;
            _applicationSettings.SelectedHerdBPNumber = null;
            _applicationSettings.SelectedFarmID = null;
            _applicationSettings.CurrentSection = MindaSection.Lookup;
        }

        /// <summary>
        /// Returns the stored token, refreshing it first when force is true or when fewer than two
        /// minutes remain before TokenExpiryDate. Example: a token saved at 10:00 with ExpiresIn
        /// 3600 expires at 11:00 local time, so calls from 10:58 onward refresh. A null refresh
        /// result leaves the old token in place, and that token is still returned.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(bool force = false)
        {
            if (_applicationSettings.AccessToken == null)
                throw new Exception("You must be signed in to the MINDA web service");

            if (force || DateTime.Now.AddMinutes(2) >= _applicationSettings.TokenExpiryDate)
            {
                LogHelper.Info("MindaAPIService", "Token expired. Refreshing token");
                // The LoggingStopwatch is disposed when this block ends, so it spans both the
                // refresh request and the save.
                using (new LoggingStopwatch())
                {
                    var authorizationState = await _oAuth2Client.RefreshAccessTokenAsync(_applicationSettings.RefreshToken, EndPoints.AuthTokenEndPointUri);
                    SaveAuthorizationState(authorizationState);
                }
            }

            return _applicationSettings.AccessToken;
        }

        /// <summary>
        /// Expiry is the device's local clock at the moment of saving plus ExpiresIn seconds,
        /// matching the DateTime.Now comparison in GetAccessTokenAsync. A null state is ignored,
        /// keeping whatever tokens were stored before.
        /// </summary>
        protected void SaveAuthorizationState(AuthorizationState authorizationState)
        {
            if (authorizationState == null)
                return;
            
            _applicationSettings.AccessToken = authorizationState.AccessToken;
            _applicationSettings.RefreshToken = authorizationState.RefreshToken;
            _applicationSettings.TokenExpiryDate = DateTime.Now.AddSeconds(authorizationState.ExpiresIn);
            _applicationSettings.UserDisplayName = authorizationState.DisplayName;
            _applicationSettings.UserID = authorizationState.UserID;           
        }

        /// <summary>
        /// Works like SaveAuthorizationState, except that the supplied string is stored as both the
        /// access and the refresh token. Expiry, display name and user id still come from
        /// authorizationState, and a null state again changes nothing.
        /// </summary>
        protected void SaveDummyApiAuthorizationState(AuthorizationState authorizationState, string dummytoken)
        {
            if (authorizationState == null)
                return;

            _applicationSettings.AccessToken = dummytoken;
            _applicationSettings.RefreshToken = dummytoken;
            _applicationSettings.TokenExpiryDate = DateTime.Now.AddSeconds(authorizationState.ExpiresIn);
            _applicationSettings.UserDisplayName = authorizationState.DisplayName;
            _applicationSettings.UserID = authorizationState.UserID;
        }

        /// <summary>
        /// PUTs the pasture-cover JSON to a fixed URL with no id appended. Only 204 NoContent
        /// counts as success, so any other status, including 200, returns false. The token is
        /// fetched before the try, so a missing sign-in throws to the caller rather than returning
        /// false.
        /// </summary>
        public async Task<bool> PutPastureCoverEventAsync(PastureCoverEventDTO pastureCover)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var pastureCoverJson = JsonConvert.SerializeObject(pastureCover);                
                LogHelper.Verbose("PutPastureCoverEvent", pastureCoverJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(EndPoints.PutPastureCoverEvent, pastureCoverJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("PutPastureCoverEvent", ex); return false;
            }
        }

        /// <summary>
        /// Sends the whole collection as one JSON array in a single PUT for any AnimalEventDTO
        /// subtype, so the result covers the batch with no status per event. Unlike PutEventAsync,
        /// it never inspects error bodies, so a batch rejected because its events already exist
        /// returns false.
        /// </summary>
        public async Task<bool> PutEventsAsync<T>(IEnumerable<T> eventDTOs, string endPoint) where T : AnimalEventDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOList = JsonConvert.SerializeObject(eventDTOs);
                LogHelper.Verbose($"{TAG} PutEvents", eventDTOList);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, eventDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                // The using disposes the error response, which may be null, after logging; its
                // body is not read here.
                using (webEx.Response)
                {
                    LogHelper.Error($"{TAG} PutEvents", webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} PutEvents", ex);
                return false;
            }
        }

        /// <summary>
        /// Appends EventId to the endpoint, so the URL must end with a slash, e.g.
        /// .../events/heats/ followed by the id. A WebException whose body ends with the
        /// already-exists suffix returns true, so re-sending an event the server already holds is
        /// reported as uploaded. Other errors return false.
        /// </summary>
        public async Task<bool> PutEventAsync<T>(T eventDTO, string endPoint) where T : AnimalEventDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOJson = JsonConvert.SerializeObject(eventDTO);
                LogHelper.Verbose($"{TAG} PutEvent", eventDTOJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint + eventDTO.EventId.ToString(), eventDTOJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error($"{TAG} PutEvent", webEx);
                    // DoesEventAlreadyExist reads the response stream inside the using block,
                    // before the response is disposed. A null response skips the body check and
                    // gives false.
                    return webEx.Response != null ? DoesEventAlreadyExist(webEx.Response, eventDTO) : false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} PutEvent", ex);
                return false;
            }
        }

        /// <summary>
        /// Expects 200 OK with a GroupUploadedResponse body, not the 204 the other uploads expect.
        /// A 200 reply whose ResponseCode is not Success, or whose Error is set, is only logged and
        /// is still returned, so callers must check ResponseCode themselves. Null means a non-200
        /// status or a caught exception.
        /// </summary>
        public async Task<GroupUploadedResponse> PutGroupAsync(GroupDTO groupDTO, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();

            try
            {
                var groupDTOJson = JsonConvert.SerializeObject(groupDTO);
                LogHelper.Verbose(groupDTO.ToString(), groupDTOJson);

                var (groupUploadedResponse, statusCode) = await _oAuth2Client.PutRequestWithResponseAsync<GroupUploadedResponse>(endPoint, groupDTOJson, accessToken);
                if (statusCode != HttpStatusCode.OK)
                    return null;
                else
                {
                    if (groupUploadedResponse.ResponseCode != GroupUploadedResponseCode.Success || groupUploadedResponse.Error != null)
                        LogHelper.Error(nameof(PutGroupAsync), $"{groupUploadedResponse.ResponseCode}: {groupUploadedResponse.Error}", null, null);                   

                    return groupUploadedResponse;
                }
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutGroupAsync), webEx);
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutGroupAsync), ex);
                return null;
            }
        }

        /// <summary>
        /// Wraps the single checklist in a one-item list so the server receives a JSON array, and
        /// returns whatever PutChecklistsAsync returns.
        /// </summary>
        public async Task<bool> PutChecklistAsync(ChecklistDTO checklistDTO, string endPoint)
        {
            var checklistDTOs = new List<ChecklistDTO>() { checklistDTO };
            return await PutChecklistsAsync(checklistDTOs, endPoint);
        }

        /// <summary>
        /// Sends one PUT carrying the whole array. 204 is success, and every other status or
        /// exception is logged and reported as false, with no inspection of the body.
        /// </summary>
        public async Task<bool> PutChecklistsAsync(IEnumerable<ChecklistDTO> checklistDTOs, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var checklistJson = JsonConvert.SerializeObject(checklistDTOs);
                LogHelper.Verbose($"{TAG} PutChecklists", checklistJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, checklistJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutChecklistAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutChecklistAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Applies the same single-to-list wrapping as PutChecklistAsync and delegates to
        /// PutHerdAuditsAsync.
        /// </summary>
        public async Task<bool> PutHerdAuditAsync(HerdAuditDTO herdAuditDTO, string endPoint)
        {
            var herdAuditDTOs = new List<HerdAuditDTO>() { herdAuditDTO };
            return await PutHerdAuditsAsync(herdAuditDTOs, endPoint);
        }

        /// <summary>
        /// Follows the same one-PUT, 204-only rule as PutChecklistsAsync, for herd audits.
        /// </summary>
        public async Task<bool> PutHerdAuditsAsync(IEnumerable<HerdAuditDTO> herdAuditDTOs, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var herdAuditsJson = JsonConvert.SerializeObject(herdAuditDTOs);
                LogHelper.Verbose($"{TAG} PutHerdAudit", herdAuditsJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, herdAuditsJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutHerdAuditsAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutHerdAuditsAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Maps the outcome of approving events onto HoldingPenUploadResponse: 204 gives Success
        /// and any other returned status gives OtherFailure. On a WebException, name-resolution
        /// failures and cancelled requests give DeviceOffline first. After that, a missing response
        /// gives OtherFailure, and a 400 whose body contains the not-approvable text gives
        /// EventsNotInApprovableState. Every remaining case gives OtherFailure.
        /// </summary>
        public async Task<HoldingPenUploadResponse> ApproveEventsAsync(IEnumerable<Guid> approvalIds, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var approvalIdsJson = JsonConvert.SerializeObject(approvalIds);
                LogHelper.Verbose($"{TAG} PutApprovals", approvalIdsJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, approvalIdsJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return HoldingPenUploadResponse.OtherFailure;

                return HoldingPenUploadResponse.Success;
            }
            catch (WebException webEx)
            {
                // Cast to HttpWebResponse to reach StatusCode. The using disposes the response
                // after WasEventNotInApprovableState has read its body.
                using (var webResponse = (HttpWebResponse)webEx.Response)
                {
                    // Checked before the null-response test because these statuses come without
                    // any server reply, e.g. a DNS lookup failing on a device with no network.
                    // They return DeviceOffline without logging.
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                            return HoldingPenUploadResponse.DeviceOffline;
                        default:
                            break;
                    }

                    if (webResponse == null)
                        return HoldingPenUploadResponse.OtherFailure;

                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            if (webResponse != null && WasEventNotInApprovableState(webResponse))
                                return HoldingPenUploadResponse.EventsNotInApprovableState;
                            else
                                return HoldingPenUploadResponse.OtherFailure;
                        // Server and gateway errors are listed apart, but they get the same
                        // logging and the same OtherFailure as the default, so the caller cannot
                        // tell them from other failures.
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.BadGateway:
                        case HttpStatusCode.GatewayTimeout:
                            LogHelper.Error(nameof(ApproveEventsAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                        default:
                            LogHelper.Error(nameof(ApproveEventsAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(ApproveEventsAsync), ex);
                return HoldingPenUploadResponse.OtherFailure;
            }
        }

        /// <summary>
        /// Classifies the outcome the same way as ApproveEventsAsync. The differences are that the
        /// id array goes as the body of a DELETE and that the not-deletable text gives
        /// EventsNotInDeletableState.
        /// </summary>
        public async Task<HoldingPenUploadResponse> DeleteEventsAsync(IEnumerable<Guid> eventIds, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var approvalIdsJson = JsonConvert.SerializeObject(eventIds);
                LogHelper.Verbose($"{TAG} DeleteEventsAsync", approvalIdsJson);

                var statusCode = await _oAuth2Client.DeleteRequestAsync(endPoint, approvalIdsJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return HoldingPenUploadResponse.OtherFailure;

                return HoldingPenUploadResponse.Success;
            }
            catch (WebException webEx)
            {
                using (var webResponse = (HttpWebResponse)webEx.Response)
                {
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                            return HoldingPenUploadResponse.DeviceOffline;
                        default:
                            break;
                    }

                    if (webResponse == null)
                        return HoldingPenUploadResponse.OtherFailure;

                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            if (webResponse != null && WasEventNotInDeletableState(webResponse))
                                return HoldingPenUploadResponse.EventsNotInDeletableState;
                            else
                                return HoldingPenUploadResponse.OtherFailure;
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.BadGateway:
                        case HttpStatusCode.GatewayTimeout:
                            LogHelper.Error(nameof(DeleteEventsAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                        default:
                            LogHelper.Error(nameof(DeleteEventsAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(DeleteEventsAsync), ex);
                return HoldingPenUploadResponse.OtherFailure;
            }
        }

        /// <summary>
        /// PUTs one event to endpoint plus EventId, like PutEventAsync, but reports a
        /// HoldingPenUploadResponse. Both 400 and 409 are checked for the version-mismatch text,
        /// which gives EventVersionMismatch. An already-exists reply counts as OtherFailure here,
        /// not as success.
        /// </summary>
        public async Task<HoldingPenUploadResponse> EditEventAsync<T>(T eventDTO, string endPoint) where T : AnimalEventDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOJson = JsonConvert.SerializeObject(eventDTO);
                LogHelper.Verbose($"{TAG} PutEvent", eventDTOJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint + eventDTO.EventId.ToString(), eventDTOJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return HoldingPenUploadResponse.OtherFailure;

                return HoldingPenUploadResponse.Success;
            }
            catch (WebException webEx)
            {
                using (var webResponse = (HttpWebResponse)webEx.Response)
                {
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                            return HoldingPenUploadResponse.DeviceOffline;
                        default:
                            break;
                    }

                    if (webResponse == null)
                        return HoldingPenUploadResponse.OtherFailure;

                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Conflict:
                            if (webResponse != null && WasEventVersionNotAMatch(webResponse))
                                return HoldingPenUploadResponse.EventVersionMismatch;
                            else
                                return HoldingPenUploadResponse.OtherFailure;
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.BadGateway:
                        case HttpStatusCode.GatewayTimeout:
                            LogHelper.Error(nameof(EditEventAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                        default:
                            LogHelper.Error(nameof(EditEventAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} EditEvent", ex);
                return HoldingPenUploadResponse.OtherFailure;
            }
        }

        /// <summary>
        /// Reads the whole error body. If reading throws, it falls back to the HTTP status
        /// description, or to the exception message when the response is not an HttpWebResponse, so
        /// there is always some text to log and test.
        /// </summary>
        private bool DoesEventAlreadyExist<T>(WebResponse response, T eventDTO) where T : AnimalEventDTO
        {
            string responseString = "No response";
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    responseString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG + " DoesEventAlreadyExist", ex);
                responseString = (response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }

            LogHelper.Info(TAG + " DoesEventAlreadyExist", "Web exception: " + responseString);

            // Uses EndsWith, where the three state checks use Contains: the suffix must be the
            // final characters of the body, so anything after it, such as a closing quote or a
            // newline, gives false.
            if (responseString.EndsWith(ALREADY_EXISTS_RESPONSE_MESSAGE_SUFFIX))
                return true;

            return false;
        }

        /// <summary>
        /// Reads and falls back the same way as DoesEventAlreadyExist, but matches with Contains,
        /// so the message may sit anywhere in the body, e.g. inside a JSON error object. Reading
        /// consumes the stream, so later code cannot read the body again.
        /// </summary>
        private bool WasEventNotInApprovableState(WebResponse response)
        {
            string responseString = "No response";
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    responseString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG + " WasEventNotInApprovableState", ex);
                responseString = (response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }

            LogHelper.Info(TAG + " WasEventNotInApprovableState", "Web exception: " + responseString);

            if (responseString.Contains(NOT_IN_APPROVABLE_STATE_RESPONSE_MESSAGE_SUFFIX))
                return true;

            return false;
        }

        /// <summary>
        /// Same read-and-Contains check, against the not-deletable text.
        /// </summary>
        private bool WasEventNotInDeletableState(WebResponse response)
        {
            string responseString = "No response";
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    responseString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG + " WasEventNotInDeletableState", ex);
                responseString = (response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }

            LogHelper.Info(TAG + " WasEventNotInDeletableState", "Web exception: " + responseString);

            if (responseString.Contains(NOT_IN_DELETABLE_STATE_RESPONSE_MESSAGE_SUFFIX))
                return true;

            return false;
        }

        /// <summary>
        /// Same read-and-Contains check, against the version-mismatch text. Both edit methods call
        /// it for 400 and for 409 replies.
        /// </summary>
        private bool WasEventVersionNotAMatch(WebResponse response)
        {
            string responseString = "No response";
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    responseString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG + " WasEventVersionNotAMatch", ex);
                responseString = (response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }

            LogHelper.Info(TAG + " WasEventVersionNotAMatch", "Web exception: " + responseString);

            if (responseString.Contains(EVENT_VERSION_ERROR_RESPONSE_MESSAGE_SUFFIX))
                return true;

            return false;
        }

        /// <summary>
        /// An empty or whitespace body gives an empty list. Otherwise it returns the ConditionTypes
        /// list from the wrapper as deserialized, which can be null when the reply lacks it; the
        /// log then shows 0.
        /// </summary>
        public async Task<List<ConditionTypeDTO>> GetConditionsAsync()
        {
            string accessToken = await GetAccessTokenAsync();
            var results = await _oAuth2Client.GetRequestAsync(EndPoints.GetConditions, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);

            if (string.IsNullOrWhiteSpace(results))
                return new List<ConditionTypeDTO>();

            var responseObj = JsonConvert.DeserializeObject<ConditionTypesResponse>(results);
            LogHelper.Verbose(TAG, "Got {0} Conditions", responseObj.ConditionTypes != null ? responseObj.ConditionTypes.Count : 0);

            return responseObj.ConditionTypes;
        }

        /// <summary>
        /// Same empty-body rule and null-passing behaviour as GetConditionsAsync, for ProductTypes.
        /// </summary>
        public async Task<List<ProductTypeDTO>> GetProductsAsync()
        {
            string accessToken = await GetAccessTokenAsync();
            var results = await _oAuth2Client.GetRequestAsync(EndPoints.GetProducts, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);

            if (string.IsNullOrWhiteSpace(results))
                return new List<ProductTypeDTO>();

            var responseObj = JsonConvert.DeserializeObject<ProductTypesResponse>(results);
            LogHelper.Verbose(TAG, "Got {0} Products", responseObj.ProductTypes != null ? responseObj.ProductTypes.Count : 0);

            return responseObj.ProductTypes;
        }

        /// <summary>
        /// Same pattern again, returning the FateCauseAndFateCodes list from the removal-reasons
        /// wrapper.
        /// </summary>
        public async Task<List<FateCauseAndFateCodeDTO>> GetRemovalReasonsAsync()
        {
            string accessToken = await GetAccessTokenAsync();
            var results = await _oAuth2Client.GetRequestAsync(EndPoints.GetRemovalReasons, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);

            if (string.IsNullOrWhiteSpace(results))
                return new List<FateCauseAndFateCodeDTO>();

            var responseObj = JsonConvert.DeserializeObject<RemovalReasonsResponse>(results);
            LogHelper.Verbose(TAG, "Got {0} Removal Reasons", responseObj.FateCauseAndFateCodes != null ? responseObj.FateCauseAndFateCodes.Count : 0);

            return responseObj.FateCauseAndFateCodes;
        }

        /// <summary>
        /// POSTs the caller's map of event ids to versions, or an empty string body when the map is
        /// null or empty. IsResponseOK records whether the status was 200. A WebException gives a
        /// new, empty EventDiffResponse with IsResponseOK false, while any other exception gives
        /// null, so callers must handle both.
        /// </summary>
        public async Task<EventDiffResponse> GetHoldingPenEventsAsync(string animalGroupBPNumber, Dictionary<Guid, int> eventIdVersions = null)
        {
            string accessToken = await GetAccessTokenAsync();
            try
            {
                // A Dictionary<Guid,int> serializes as a JSON object keyed by the Guid strings, so
                // one event at version 3 becomes a single property whose value is 3.
                var requestObj = eventIdVersions != null && eventIdVersions.Count > 0 ? JsonConvert.SerializeObject(eventIdVersions) : string.Empty;
                LogHelper.Verbose(eventIdVersions?.ToString() ?? "null", requestObj);

                var (soakEvents, statusCode) = await _oAuth2Client.PostRequestWithResponseAsync<EventDiffResponse>(
                    EndPoints.GetHoldingPenEvents.Replace("animalGroupBPNumber", animalGroupBPNumber), requestObj, accessToken);

                soakEvents.IsResponseOK = statusCode == HttpStatusCode.OK;

                return soakEvents;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(GetHoldingPenEventsAsync), webEx);

                    return new EventDiffResponse() { IsResponseOK = false };
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(GetHoldingPenEventsAsync), ex);
                return null;
            }
        }

        /// <summary>
        /// Shared by the four lookup-list methods below: a GET with the long timeout, an empty list
        /// for an empty body, and otherwise a bare JSON array of enum DTOs.
        /// </summary>
        private async Task<List<MindaEnumDTO>> GetEnumDefinitionsAsync(string url)
        {
            string accessToken = await GetAccessTokenAsync();
            var results = await _oAuth2Client.GetRequestAsync(url, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);

            if (string.IsNullOrWhiteSpace(results))
                return new List<MindaEnumDTO>();

            var responseObj = JsonConvert.DeserializeObject<List<MindaEnumDTO>>(results);

            LogHelper.Verbose(TAG, $"Got {responseObj.Count()} Animal Disposal Methods");

            return responseObj;
        }

        /// <summary>
        /// Each of these four wrappers passes its own URL to GetEnumDefinitionsAsync and logs the
        /// count again under its own label.
        /// </summary>
        public async Task<List<MindaEnumDTO>> GetAnimalDisposalMethodsAsync()
        {
            var results = await GetEnumDefinitionsAsync(EndPoints.GetAnimalDisposalMethods);

            LogHelper.Verbose(TAG, $"Got {results.Count()} Animal Disposal Methods");

            return results;
        }

        public async Task<List<MindaEnumDTO>> GetEidReplacementReasonsAsync()
        {            
            var results = await GetEnumDefinitionsAsync(EndPoints.GetEidReplacementReasons);

            LogHelper.Verbose(TAG, $"Got {results.Count()} Eid Replacement Reasons");

            return results;
        }

        public async Task<List<MindaEnumDTO>> GetProductionTypesAsync()
        {
            var results = await GetEnumDefinitionsAsync(EndPoints.GetProductionTypes);

            LogHelper.Verbose(TAG, $"Got {results.Count()} Production Types");

            return results;
        }

        public async Task<List<MindaEnumDTO>> GetDiedTypesAsync()
        {
            var results = await GetEnumDefinitionsAsync(EndPoints.GetDiedTypes);

            LogHelper.Verbose(TAG, $"Got {results.Count()} Died Types");

            return results;
        }

        /// <summary>
        /// Follows the usual herd-download shape: replace the placeholder, GET with the long
        /// timeout, deserialize, with no try block.
        /// </summary>
        public async Task<TemporaryTagsDTO> GetTemporaryTagsAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetTemporaryTagsAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.TemporaryTags.Replace("animalGroupBPNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<TemporaryTagsDTO>(result);
        }

        /// <summary>
        /// PUTs the tag array to the caller's URL. 204 is success, and every other status or
        /// exception gives false.
        /// </summary>
        public async Task<bool> PutTemporaryTagsAsync(IEnumerable<TemporaryTagDTO> temporaryTagDTOs, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var temporaryTagDTOList = JsonConvert.SerializeObject(temporaryTagDTOs);
                LogHelper.Verbose($"{TAG} GetTemporaryTagsAsync", temporaryTagDTOList);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, temporaryTagDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutTemporaryTagsAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutTemporaryTagsAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the tag ids as a JSON array in a DELETE body, with the same 204-only success rule
        /// as the put.
        /// </summary>
        public async Task<bool> DeleteTemporaryTagsAsync(IEnumerable<Guid> temporaryTagIds, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var temporaryTagIdDTOList = JsonConvert.SerializeObject(temporaryTagIds);
                LogHelper.Verbose($"{TAG} GetTemporaryTagsAsync", temporaryTagIdDTOList);

                var statusCode = await _oAuth2Client.DeleteRequestAsync(endPoint, temporaryTagIdDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutTemporaryTagsAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutTemporaryTagsAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Calls ToList before serializing, so a lazy sequence of requests is enumerated once here.
        /// It posts the list and deserializes the reply only on 200, with NotificationConverter
        /// registered as a custom converter. Null stands for any non-200 reply or caught exception.
        /// </summary>
        public async Task<NotificationResponseDTO> GetNotificationsAsync(IEnumerable<NotificationRequest> notificationRequests)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var notificationDTOList = JsonConvert.SerializeObject(notificationRequests.ToList());
                LogHelper.Verbose($"{TAG} GetNotificationsAsync", notificationDTOList);

                var (responseJson, statusCode) = await _oAuth2Client.PostRequestWithResponseAsync(EndPoints.Notifications, notificationDTOList, accessToken);
                if (statusCode != HttpStatusCode.OK)
                    return null;

                JsonConverter[] converters = { new NotificationConverter() };
                return JsonConvert.DeserializeObject<NotificationResponseDTO>(responseJson, new JsonSerializerSettings { Converters = converters });
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(GetNotificationsAsync), webEx);
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(GetNotificationsAsync), ex);
                return null;
            }
        }

        /// <summary>
        /// The categories are not tied to a herd, so no placeholder is replaced, and the reply is
        /// read as a bare JSON array.
        /// </summary>
        public async Task<List<AnimalNoteCategoryDTO>> GetAnimalNoteCategoriesAsync()
        {
            LogHelper.Verbose(TAG, "GetAnimalNoteCategoriesAsync");
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetAnimalNoteCategory, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<List<AnimalNoteCategoryDTO>>(result);
        }

        public async Task<AnimalNotesDTO> GetAnimalNotesAsync(string animalGroupBPNumber)
        {
            LogHelper.Verbose(TAG, "GetAnimalNotesAsync");
            string accessToken = await GetAccessTokenAsync();
            // Replaces the lower-case-p placeholder to match the spelling of the GetAnimalNotes
            // URL.
            var result = await _oAuth2Client.GetRequestAsync(EndPoints.GetAnimalNotes.Replace("animalGroupBpNumber", animalGroupBPNumber), accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<AnimalNotesDTO>(result);
        }

        /// <summary>
        /// PUTs the notes as one JSON array to the caller's URL; only 204 counts as success.
        /// </summary>
        public async Task<bool> PutAnimalNotesAsync(IEnumerable<AnimalNoteDTO> animalNotesDTOs, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var animalNotesDTOList = JsonConvert.SerializeObject(animalNotesDTOs);
                LogHelper.Verbose($"{TAG} PutAnimalNotesAsync", animalNotesDTOList);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, animalNotesDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(PutAnimalNotesAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(PutAnimalNotesAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Sends one note, serialized as a JSON object rather than an array, in a DELETE body; only
        /// 204 counts as success.
        /// </summary>
        public async Task<bool> DeleteAnimalNotesAsync(AnimalNoteDTO animalNotesDTO, string endPoint)
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var animalNotesDTOList = JsonConvert.SerializeObject(animalNotesDTO);
                LogHelper.Verbose($"{TAG} DeleteAnimalNotesAsync", animalNotesDTOList);

                var statusCode = await _oAuth2Client.DeleteRequestAsync(endPoint, animalNotesDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(DeleteAnimalNotesAsync), webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(DeleteAnimalNotesAsync), ex);
                return false;
            }
        }

        /// <summary>
        /// Batch counterpart for NaitOnlyDTO subtypes, with the same single-PUT, 204-only rule as
        /// PutEventsAsync and no inspection of error bodies.
        /// </summary>
        public async Task<bool> PutNaitOnlyEventsAsync<T>(IEnumerable<T> eventDTOs, string endPoint) where T : NaitOnlyDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOList = JsonConvert.SerializeObject(eventDTOs);
                LogHelper.Verbose($"{TAG} PutNaitOnlyEvents", eventDTOList);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint, eventDTOList, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error($"{TAG} PutNaitOnlyEvents", webEx);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} PutNaitOnlyEvents", ex);
                return false;
            }
        }

        /// <summary>
        /// Mirrors PutEventAsync for NaitOnlyDTO: EventId is appended to the URL, and a
        /// WebException whose body ends with the already-exists suffix counts as success.
        /// </summary>
        public async Task<bool> PutNaitOnlyEventAsync<T>(T eventDTO, string endPoint) where T : NaitOnlyDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOJson = JsonConvert.SerializeObject(eventDTO);
                LogHelper.Verbose($"{TAG} PutNaitOnlyEvent", eventDTOJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint + eventDTO.EventId.ToString(), eventDTOJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return false;

                return true;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error($"{TAG} PutEvent", webEx);
                    return webEx.Response != null ? DoesNaitOnlyEventAlreadyExist(webEx.Response, eventDTO) : false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} PutNaitOnlyEvent", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the same body read and EndsWith test as DoesEventAlreadyExist, typed for
        /// NaitOnlyDTO. Its log entries use the DoesEventAlreadyExist tag.
        /// </summary>
        private bool DoesNaitOnlyEventAlreadyExist<T>(WebResponse response, T eventDTO) where T : NaitOnlyDTO
        {
            string responseString = "No response";
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    responseString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG + " DoesEventAlreadyExist", ex);
                responseString = (response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }

            LogHelper.Info(TAG + " DoesEventAlreadyExist", "Web exception: " + responseString);

            if (responseString.EndsWith(ALREADY_EXISTS_RESPONSE_MESSAGE_SUFFIX))
                return true;

            return false;
        }

        /// <summary>
        /// Mirrors EditEventAsync for NaitOnlyDTO. The status mapping is the same, including the
        /// version-mismatch check on 400 and 409.
        /// </summary>
        public async Task<HoldingPenUploadResponse> EditNaitOnlyEventAsync<T>(T eventDTO, string endPoint) where T : NaitOnlyDTO
        {
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var eventDTOJson = JsonConvert.SerializeObject(eventDTO);
                LogHelper.Verbose($"{TAG} PutNaitOnlyEvent", eventDTOJson);

                var statusCode = await _oAuth2Client.PutRequestAsync(endPoint + eventDTO.EventId.ToString(), eventDTOJson, accessToken);
                if (statusCode != HttpStatusCode.NoContent)
                    return HoldingPenUploadResponse.OtherFailure;

                return HoldingPenUploadResponse.Success;
            }
            catch (WebException webEx)
            {
                using (var webResponse = (HttpWebResponse)webEx.Response)
                {
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                            return HoldingPenUploadResponse.DeviceOffline;
                        default:
                            break;
                    }

                    if (webResponse == null)
                        return HoldingPenUploadResponse.OtherFailure;

                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Conflict:
                            if (webResponse != null && WasEventVersionNotAMatch(webResponse))
                                return HoldingPenUploadResponse.EventVersionMismatch;
                            else
                                return HoldingPenUploadResponse.OtherFailure;
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.BadGateway:
                        case HttpStatusCode.GatewayTimeout:
                            LogHelper.Error(nameof(EditNaitOnlyEventAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                        default:
                            LogHelper.Error(nameof(EditNaitOnlyEventAsync), webEx);
                            return HoldingPenUploadResponse.OtherFailure;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"{TAG} EditNaitOnlyEvent", ex);
                return HoldingPenUploadResponse.OtherFailure;
            }
        }

        /// <summary>
        /// Builds the URL before fetching the token. startDateTime is converted to UTC and
        /// formatted with DATE_TIME_FORMAT as dateFrom, so the same instant gives the same query
        /// whatever offset it carried.
        /// </summary>
        public async Task<RecentActivityUserResponse> GetRecentActivityUsersAsync(string animalGroupBPNumber, DateTimeOffset startDateTime)
        {
            LogHelper.Verbose(TAG, "GetRecentActivityUsersAsync");

            var endpoint = EndPoints.GetRecentActivityUsers.Replace("animalGroupBPNumber", animalGroupBPNumber) + "?dateFrom=" + startDateTime.ToUniversalTime().ToString(DATE_TIME_FORMAT);
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(endpoint, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<RecentActivityUserResponse>(result);
        }

        /// <summary>
        /// Sends the ids as an array of Guid strings. The status code is not checked, so whatever
        /// the client deserialized is returned. A WebException gives an empty list, and any other
        /// exception gives null.
        /// </summary>
        public async Task<List<HoldingPenEventDTO>> GetRecentActivityEventsAsync(string animalGroupBPNumber, List<Guid> guids)
        {
            LogHelper.Verbose(TAG, "GetRecentActivityEventsAsync");
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var guidsToSend = JsonConvert.SerializeObject(guids.Select(x => x.ToString()).ToList());
                var (responses, statusCode) = await _oAuth2Client.PostRequestWithResponseAsync<List<HoldingPenEventDTO>>(
                    EndPoints.GetRecentActivityEvents.Replace("animalGroupBPNumber", animalGroupBPNumber), guidsToSend, accessToken);

                return responses;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(GetRecentActivityEventsAsync), webEx);
                    return new List<HoldingPenEventDTO>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(GetRecentActivityEventsAsync), ex);
                return null;
            }
        }

        /// <summary>
        /// Chooses exactly one query parameter. A non-null recentActivityStartRowId wins and
        /// startDateTime is ignored, so row id 42 gives ?startRowId=42. Only when the row id is
        /// null is the UTC-formatted date sent as startDateTime.
        /// </summary>
        public async Task<RecentActivityResponse> GetRecentActivitiesAsync(string animalGroupBPNumber, DateTimeOffset startDateTime, int? recentActivityStartRowId)
        {
            LogHelper.Verbose(TAG, "GetRecentActivitiesAsync");

            var queryString = recentActivityStartRowId != null ? $"startRowId={recentActivityStartRowId}" : "startDateTime=" + startDateTime.ToUniversalTime().ToString(DATE_TIME_FORMAT);
            var endpoint = EndPoints.GetRecentActivities.Replace("animalGroupBPNumber", animalGroupBPNumber) + "?" + queryString;
            string accessToken = await GetAccessTokenAsync();
            var result = await _oAuth2Client.GetRequestAsync(endpoint, accessToken, HERD_DOWNLOAD_TIMEOUT_SECONDS);
            return JsonConvert.DeserializeObject<RecentActivityResponse>(result);
        }

        /// <summary>
        /// Converts each input item into a HistoricAnimal before serializing, so only what that
        /// type carries is posted. Returns the parsed response on 200, and null on any other status
        /// or caught exception.
        /// </summary>
        public async Task<HistoricAnimalResponse> GetRecentActivityHistoricAnimalsAsync(List<HistoricAnimalWithRecentActivityId> historicAnimals)
        {            
            var accessToken = await GetAccessTokenAsync();
            try
            {
                var historicAnimalsJson = JsonConvert.SerializeObject(historicAnimals.Select(x => new HistoricAnimal(x)).ToList());
                LogHelper.Verbose($"{TAG} GetRecentActivityHistoricAnimalsAsync", historicAnimalsJson);

                var (responseObj, statusCode) = await _oAuth2Client.PostRequestWithResponseAsync<HistoricAnimalResponse>(EndPoints.PostAnimalManagementNumber, historicAnimalsJson, accessToken);
                if (statusCode != HttpStatusCode.OK)
                    return null;

                return responseObj;
            }
            catch (WebException webEx)
            {
                using (webEx.Response)
                {
                    LogHelper.Error(nameof(GetRecentActivityHistoricAnimalsAsync), webEx);
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(nameof(GetRecentActivityHistoricAnimalsAsync), ex);
                return null;
            }
        }
    }
}
