/*
 * Adds asynchronous request methods to OAuth2Client. The token requests and the PUT without a
 * response body wrap the synchronous client calls in Task.Run, so they run on a thread-pool
 * thread. GET, DELETE and the response-reading POST and PUT share SendAsync, which builds an
 * HttpWebRequest, has the client authorize it, writes any JSON body and reads the whole response
 * as text. The typed overloads deserialize that text with Json.NET and pass the status code along.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DORVIREN.MINDASuite.Core.Domain;
using Newtonsoft.Json;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    /// <summary>
    /// The asynchronous forms of the OAuth2Client calls that the web service client makes.
    /// Like the synchronous calls, a response other than success raises a WebException carrying the response.
    /// </summary>
    public static class OAuth2ClientExtensions
    {
        /// <summary>
        /// Given in seconds; SendAsync converts it to milliseconds.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 100;
        /// <summary>
        /// The log tag, "MINDA OAuth2Client".
        /// </summary>
        private static readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "OAuth2Client");

        public static Task<AuthorizationState> RequestAccessTokenAsync(this OAuth2Client client, string username, string password, string authTokenEndPointUri)
        {
            return Task.Run(() => client.RequestAccessToken(username, password, authTokenEndPointUri));
        }

        public static Task<AuthorizationState> RefreshAccessTokenAsync(this OAuth2Client client, string refreshToken, string authTokenEndPointUri)
        {
            return Task.Run(() => client.RefreshAccessToken(refreshToken, authTokenEndPointUri));
        }

        public static Task<HttpStatusCode> PutRequestAsync(this OAuth2Client client, string uri, string data, string accessToken)
        {
            return Task.Run(() => client.PutRequest(uri, data, accessToken));
        }

        /// <summary>
        /// GET is the only SendAsync caller that takes a caller-supplied timeout; the other callers
        /// use the default.
        /// </summary>
        public static async Task<string> GetRequestAsync(this OAuth2Client client, string uri, string accessToken, int timeoutSeconds = DEFAULT_TIMEOUT_SECONDS)
        {
            var (responseData, _) = await SendAsync(client, "GET", uri, null, accessToken, timeoutSeconds);
            return responseData;
        }

        public static async Task<HttpStatusCode> DeleteRequestAsync(this OAuth2Client client, string uri, string data, string accessToken)
        {
            // The response body is read but thrown away; only the status code is returned.
            var (_, statusCode) = await SendAsync(client, "DELETE", uri, data, accessToken, DEFAULT_TIMEOUT_SECONDS);
            return statusCode;
        }

        public static Task<(string, HttpStatusCode)> PostRequestWithResponseAsync(this OAuth2Client client, string uri, string data, string accessToken)
        {
            return SendAsync(client, "POST", uri, data, accessToken, DEFAULT_TIMEOUT_SECONDS);
        }

        public static async Task<(T, HttpStatusCode)> PostRequestWithResponseAsync<T>(this OAuth2Client client, string uri, string data, string accessToken)
        {
            var (responseData, statusCode) = await SendAsync(client, "POST", uri, data, accessToken, DEFAULT_TIMEOUT_SECONDS);
            // The response text is deserialized as T and returned alongside the status code.
            return (JsonConvert.DeserializeObject<T>(responseData), statusCode);
        }

        public static async Task<(T, HttpStatusCode)> PutRequestWithResponseAsync<T>(this OAuth2Client client, string uri, string data, string accessToken)
        {
            var (responseData, statusCode) = await SendAsync(client, "PUT", uri, data, accessToken, DEFAULT_TIMEOUT_SECONDS);
            return (JsonConvert.DeserializeObject<T>(responseData), statusCode);
        }

        private static async Task<(string, HttpStatusCode)> SendAsync(OAuth2Client client, string method, string uri, string data, string accessToken, int timeoutSeconds)
        {
            LogHelper.Info(TAG, "Making {0} request: {1}", method, uri);

            // WebRequest.Create picks the request type from the URI scheme, and the cast expects
            // an http or https URI.
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            // Converts seconds to milliseconds, so the default of 100 becomes 100000.
            request.Timeout = timeoutSeconds * 1000;
            // Gzip or deflate responses are decompressed before the reader sees them.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // Authorization is applied before the body is written, because HttpWebRequest headers
            // can no longer change once the request stream is opened.
            client.AuthorizeRequest(request, accessToken);

            // The timing covers writing the body and reading the response. It is logged when the
            // block is left, including when an exception escapes.
            using (new LoggingStopwatch($"{TAG} {method} {uri}"))
            {
                // A null body (as GET passes) sends no content, content type or length.
                if (data != null)
                {
                    byte[] dataBytes = Encoding.UTF8.GetBytes(data);
                    request.ContentType = "application/json";
                    // ContentLength counts UTF-8 bytes, not characters: "é" is one character but
                    // two bytes.
                    request.ContentLength = dataBytes.Length;

                    using (var stream = await request.GetRequestStreamAsync())
                    {
                        await stream.WriteAsync(dataBytes, 0, dataBytes.Length);
                    }
                }

                // HttpWebRequest throws a WebException for error statuses, so only successful
                // responses reach the log and the return below.
                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var responseData = await reader.ReadToEndAsync();
                    LogHelper.Info(TAG, "Server Response {0} {1}", ((int)response.StatusCode).ToString(), response.StatusCode.ToString());
                    return (responseData, response.StatusCode);
                }
            }
        }
    }
}
