/*
 * Talks to an OAuth 2 token endpoint, and to an API that takes bearer tokens, through
 * HttpWebRequest. RequestAccessToken (password grant) and RefreshAccessToken (refresh-token grant)
 * post form-encoded bodies that carry the client id and secret given to the constructor. Both
 * parse the JSON reply into an AuthorizationState. GetRequest and PutRequest take an access token
 * and attach it through AuthorizeRequest. AuthorizationState also splits its space-separated scope
 * string into key/value pairs, and UserID and DisplayName are read from those pairs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DORVIREN.MINDASuite.Core.Domain;
using Newtonsoft.Json;
using Exception = System.Exception;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public class OAuth2Client
    {
        private string _clientId;
        private string _clientSecret;
        /// <summary>
        /// Area tag for LogHelper, made of the app-wide tag followed by the class name.
        /// </summary>
        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "OAuth2Client");

        public OAuth2Client(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// Returns the parsed token on success, or null when the server answers with an HTTP error
        /// status; other web failures are rethrown, and exceptions that are not web exceptions are
        /// not caught here.
        /// </summary>
        public AuthorizationState RequestAccessToken(string username, string password, string authTokenEndPointUri)
        {
            try
            {
                LogHelper.Info(TAG, "Requesting token from " + authTokenEndPointUri);
                var request = (HttpWebRequest)WebRequest.Create(authTokenEndPointUri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

                // Each value is escaped with Uri.EscapeDataString so that characters such as & or
                // = in a password cannot break the form fields. Disposing the writer closes the
                // request stream, which has to happen before GetResponse.
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write("username=" + Uri.EscapeDataString(username));
                    writer.Write("&password=" + Uri.EscapeDataString(password));
                    writer.Write("&grant_type=password");
                    writer.Write("&client_id=" + Uri.EscapeDataString(_clientId));
                    writer.Write("&client_secret=" + Uri.EscapeDataString(_clientSecret));
                }

                request.AllowAutoRedirect = true;
                // Only the username and client id are written to the verbose log; the password and
                // secret are not.
                LogHelper.Verbose(TAG, "username=" + Uri.EscapeDataString(username));
                LogHelper.Verbose(TAG, "&client_id=" + Uri.EscapeDataString(_clientId));
                
                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var responseData = reader.ReadToEnd();
                        // JsonConvert honours the DataMember names on AuthorizationState, so
                        // access_token fills AccessToken, expires_in fills ExpiresIn, and so on.
                        return JsonConvert.DeserializeObject<AuthorizationState>(responseData);
                    }
                }
            }
            catch (WebException ex)
            {
                LogHelper.Info(TAG, "Got a web exception " + ex.Message);
                // ProtocolError means the server did reply, but with a non-success status;
                // GetResponse throws for such statuses instead of returning them.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // HttpWebResponse other than OK.. treat as unable to authenticate.
                    var response = ex.Response as HttpWebResponse;

                    if (response != null)
                    {
                        return null;
                    }
                }               

                // Failures without a server response, such as timeouts or connection errors, go
                // back to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Unlike RequestAccessToken, every failure here, web or otherwise, is logged and returned
        /// as null, so a null result cannot tell a rejected refresh token from a lost connection.
        /// </summary>
        public AuthorizationState RefreshAccessToken(string refreshToken, string authTokenEndPointUri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(authTokenEndPointUri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write("refresh_token=" + Uri.EscapeDataString(refreshToken));
                    writer.Write("&grant_type=refresh_token");
                    writer.Write("&client_id=" + Uri.EscapeDataString(_clientId));
                    writer.Write("&client_secret=" + Uri.EscapeDataString(_clientSecret));
                }

                request.AllowAutoRedirect = true;

                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var responseData = reader.ReadToEnd();
                        return JsonConvert.DeserializeObject<AuthorizationState>(responseData);
                    }
                }
            }
            catch (WebException ex)
            {
                LogHelper.Info(TAG, ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.Info(TAG, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends data as a UTF-8 JSON body with the bearer token and returns the status code; error
        /// statuses surface as a WebException thrown from GetResponse, not as a return value.
        /// </summary>
        public HttpStatusCode PutRequest(string uri, string data, string accessToken)
        {
            LogHelper.Info(TAG, "Putting request: {0}\r\n{1}", uri, data);

            byte[] dataBytes = UTF8Encoding.UTF8.GetBytes(data);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "PUT";
            request.ContentType = "application/json";
            // ContentLength is the byte count, not the character count, and must be set before the
            // request stream is opened; "é" gives 2 here against a string length of 1.
            request.ContentLength = dataBytes.Length;

            AuthorizeRequest(request, accessToken);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            HttpWebResponse response;
            // Writing the body and waiting for the response happen inside the LoggingStopwatch
            // scope; reading and logging the reply happen after it.
            using (LoggingStopwatch stopwatch = new LoggingStopwatch())
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(dataBytes, 0, dataBytes.Length);
                    stream.Close();
                }

                response = (HttpWebResponse)request.GetResponse();
            }

            string responseData;
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                responseData = reader.ReadToEnd();
            }

            LogHelper.Info(TAG, "Server Response {0} {1}", ((int)response.StatusCode).ToString(), response.StatusCode.ToString());

            // Headers are walked by position, so each key and its value come from the same index.
            for (int i = 0; i < response.Headers.Count; i++)
            {
                LogHelper.Verbose(TAG, "{0}: {1}", response.Headers.Keys[i].ToString(), response.Headers.Get(i));
            }

            LogHelper.Verbose(TAG, "Data: {0}", responseData);

            return response.StatusCode;
        }

        /// <summary>
        /// Makes an authorized GET request.
        /// </summary>
        /// <param name="uri">The request URI.</param>
        /// <param name="accessToken">The access token.</param>
        /// <returns></returns>
        /// <exception cref="System.Net.WebException"></exception>
        public string GetRequest(string uri, string accessToken)
        {
            LogHelper.Info(TAG, "Making request: {0}", uri);

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";

            AuthorizeRequest(request, accessToken);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            HttpWebResponse response;
            using (LoggingStopwatch stopwatch = new LoggingStopwatch())
            {
                response = (HttpWebResponse)request.GetResponse();
            }

            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // Returns the whole body as text, already decompressed if the server used gzip or
                // deflate.
                return reader.ReadToEnd();
            }
        }

        public void AuthorizeRequest(HttpWebRequest request, string accessToken)
        {
            // The token is data-escaped and put after "Bearer " in the Authorization header.
            request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + Uri.EscapeDataString(accessToken));
        }
    }

    /// <summary>
    /// Token response body: the DataMember names give the JSON field names, and IgnoreDataMember
    /// keeps the derived properties below out of serialization.
    /// </summary>
    [DataContract]
    public class AuthorizationState
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Holds the number sent in expires_in as is; no expiry time is computed from it here.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "scope")]
        public string RawScope { get; set; }

        [IgnoreDataMember]
        public List<Tuple<string, string>> Scope
        {
            get
            {
                // Recomputed on every read. The raw string is split on spaces and each entry on
                // colons; the first part becomes the key, and the second the value, or an empty
                // value unless there are exactly two parts. "UserId:42 Name:Herd%20Admin read"
                // gives (UserId, 42), (Name, Herd%20Admin) and (read, "").
                var scopeEntries = RawScope.Split(' ');
                return scopeEntries.Select(entry =>
                    {
                        var parts = entry.Split(':');
                        return new Tuple<string, string>(parts[0], parts.Length == 2 ? parts[1] : "");
                    }).ToList();
            }
        }

        [IgnoreDataMember]
        public string UserID
        {
            get
            {
                // The first UserId entry wins and a missing one gives an empty string; the value
                // is URL-decoded, so %20 becomes a space.
                var userIdEntry = Scope.FirstOrDefault(entry => entry.Item1 == "UserId");
                if (userIdEntry == null) return string.Empty;
                return HttpUtility.UrlDecode(userIdEntry.Item2);
            }
        }

        [IgnoreDataMember]
        public string DisplayName
        {
            get
            {
                // Same lookup as UserID, using the Name key.
                var nameEntry = Scope.FirstOrDefault(entry => entry.Item1 == "Name");
                if (nameEntry == null) return string.Empty;
                return HttpUtility.UrlDecode(nameEntry.Item2);
            }
        }
    }
}
