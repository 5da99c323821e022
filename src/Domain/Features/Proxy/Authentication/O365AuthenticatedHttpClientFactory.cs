/*
 * Obtains an OAuth access token from the tenant's token endpoint and returns a new HttpClient that
 * sends it on every request. Tenant name, client ID and client key come from app settings, and
 * each is checked for a non-blank value before any request is made. The O365Authentication passed
 * in picks the grant: DelegatePermissions sends a password grant with the user's credentials, and
 * any other subclass sends client credentials. Its Resource is sent with either grant, and its
 * AuthVersion, unless Default, is added as an api-version query parameter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.Authentication
{
    /// <summary>
    /// Each call to GetHttpClientAsync requests a fresh token and builds a new HttpClient; no token
    /// or client is kept between calls.
    /// </summary>
    public class O365AuthenticatedHttpClientFactory
    {
        private readonly IAppSettingsManager appSettingsManager;

        public O365AuthenticatedHttpClientFactory(IAppSettingsManager appSettingsManager)
        {
            this.appSettingsManager = appSettingsManager;
        }

        /// <summary>
        /// A null authentication throws NullReferenceException when AuthVersion is read, as does a
        /// null Resource when the form is built.
        /// </summary>
        public async Task<HttpClient> GetHttpClientAsync(O365Authentication authentication)
        {
            string tenantName = appSettingsManager.GetAppSetting("AzureTenantname");
            if (string.IsNullOrWhiteSpace(tenantName))
                throw new ArgumentException("AzureTenantname not set in the application configuration");

            string clientID = appSettingsManager.GetAppSetting("AzureADClientID");
            if (string.IsNullOrWhiteSpace(clientID))
                throw new ArgumentException("AzureADClientID not set in the application configuration");

            string clientKey = appSettingsManager.GetAppSetting("AzureADKey");
            if (string.IsNullOrWhiteSpace(clientKey))
                throw new ArgumentException("AzureADKey not set in the application configuration");

            // The tenant name from settings becomes a path segment of the token endpoint.
            string authenticationUrl = $"https://login.microsoftonline.com/{tenantName}/oauth2/token";
            // Default is null and AuthenticationVersion does not overload ==, so this is a null
            // check; with V1_0 the URL ends in "/oauth2/token?api-version=1.0".
            if (authentication.AuthVersion != O365Authentication.AuthenticationVersions.Default)
                authenticationUrl += $"?api-version={authentication.AuthVersion.Value}";

            HttpContent content = null;

            //Resource owner grant password authentication
            if (authentication is O365Authentication.DelegatePermissions delegatePermissions)
            {
                content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientID),
                    new KeyValuePair<string, string>("client_secret", clientKey),
                    new KeyValuePair<string, string>("resource", authentication.Resource.Value),
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", delegatePermissions.Username),
                    new KeyValuePair<string, string>("password", delegatePermissions.Password)
                });
            }
            //Client credintials grant
            else
            {

                // Reached for ApplicationPermissions and any other non-delegate subclass; no user
                // credentials are sent.
                content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientID),
                    new KeyValuePair<string, string>("client_secret", clientKey),
                    new KeyValuePair<string, string>("resource", authentication.Resource.Value),
                    new KeyValuePair<string, string>("grant_type", "client_credentials")
                });
            }

            var httpClient = new HttpClient();
            // FormUrlEncodedContent posts the pairs as an application/x-www-form-urlencoded body,
            // which the token endpoint reads.
            var response = await httpClient.PostAsync(authenticationUrl, content);

            //if the response returns an error, parse it and throw an exception
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read as JSON, and only error_description goes into the thrown
                // message.
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                throw new Exception($"Failed to obtain oauth token: {errorResponse.error_description}");
            }

            var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync());
            // token_type supplies the scheme and access_token the credential; putting them in the
            // default headers attaches them to every request made with the returned client. Expiry
            // fields are read but not acted on here.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenResponse.token_type, tokenResponse.access_token);

            return httpClient;
        }

        #region response classes
        /// <summary>
        /// Property names are lower case with underscores so Json.NET maps them straight from the
        /// response's JSON keys.
        /// </summary>
        class ErrorResponse
        {
            public string error { get; set; }
            public string error_description { get; set; }
            public int[] error_codes { get; set; }
            public DateTimeOffset timestamp { get; set; }
            public Guid trace_id { get; set; }
            public Guid correlation_id { get; set; }
        }

        /// <summary>
        /// All values are read as strings; only token_type and access_token are used by the
        /// factory.
        /// </summary>
        class TokenResponse
        {
            public string token_type { get; set; }
            public string scope { get; set; }
            public string expires_in { get; set; }
            public string ext_expires_in { get; set; }
            public string expires_on { get; set; }
            public string not_before { get; set; }
            public string resource { get; set; }
            public string access_token { get; set; }
            public string refresh_token { get; set; }
        }
        #endregion
    }
}
