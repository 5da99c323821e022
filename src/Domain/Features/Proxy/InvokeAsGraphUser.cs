/*
 * Forwards a caller's request to Microsoft Graph under a configured service account, but only for
 * users in one of two admin roles and only when a stored safelist entry's IsMatch accepts the
 * method and URL. ExecuteAsync checks roles and validates and normalises the command. It then
 * loads every safelist row and asks each one whether it matches. Next it reads the account name
 * and password from app settings, gets an authenticated HttpClient, sends the request and copies
 * status, body and headers into a Result. A non-success response is turned into an exception, so a
 * Result that is returned always reports success.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Domain.Features.Proxy.Authentication;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Objects;
using static GovernMetadata.BLL.V1.Domain.Features.Proxy.Authentication.O365Authentication;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy
{
    public class InvokeAsGraphUser : IFeature<InvokeAsGraphUser.Command, InvokeAsGraphUser.Result>
    {
        private GovernMetadataQueryContainer _container;
        private O365AuthenticatedHttpClientFactory _o365AuthenticatedHttpClientFactory;
        private IAppSettingsManager _appSettingsManager;
        private IRightsManager _rightsManager;

        public InvokeAsGraphUser(GovernMetadataQueryContainer container, O365AuthenticatedHttpClientFactory o365AuthenticatedHttpClientFactory,
            IAppSettingsManager appSettingsManager, IRightsManager rightsManager)
        {
            _container = container;
            _o365AuthenticatedHttpClientFactory = o365AuthenticatedHttpClientFactory;
            _appSettingsManager = appSettingsManager;
            _rightsManager = rightsManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Either role is enough; a user in neither is rejected before any of the command is
            // read.
            if (!_rightsManager.IsCurrentUserInAnyMeldeviaRole(MeldeviaRole.Global_Admins)
                && !_rightsManager.IsCurrentUserInAnyMeldeviaRole(MeldeviaRole.GovernMetadataAdmins))
            {
                throw new UnauthorizedAccessException("Current user is not part of Meldevia global admins or govern metadata admin");
            }
            
            if (string.IsNullOrEmpty(command.Url))
            {
                throw new InvalidRequestException("Url cannot be empty");
            }

            if (string.IsNullOrEmpty(command.Method))
            {
                throw new InvalidRequestException("Method cannot be empty");
            }

            // From here on, the safelist check, URL prefixing and the switch below all see the
            // trimmed, lower-case method; the URL keeps its case for the outgoing call and is
            // lower-cased only when it is passed to IsMatch.
            command.Url = command.Url.Trim();
            command.Method = command.Method.ToLower().Trim();

            if (!command.Url.StartsWith("https://graph.microsoft.com", StringComparison.OrdinalIgnoreCase))
            {
                command.Url = "https://graph.microsoft.com" + command.Url;
            }

            // The whole safelist table is loaded and matched in memory; the create and update
            // features store entries lower-cased, which lines up with the lower-cased method and
            // URL passed here.
            var whitelistedRequests = await _container.GM_WhitelistedRequest.ToListAsync();
            var allowed = whitelistedRequests.Any(x => x.IsMatch(command.Method, command.Url.ToLower()));

            if (!allowed)
            {
                throw new RequestedUrlAndMethodWasNotSafelistedException(command.Method, command.Url);
            }

            // command.ServiceAccount names an app setting that holds the account; the password is
            // read from the same key with "Password" appended, so "GraphSvc" also reads
            // "GraphSvcPassword". A missing or blank value for either stops the call before any
            // authentication.
            var serviceAccount = _appSettingsManager.GetAppSetting(command.ServiceAccount);
            var serviceAccountPassword = _appSettingsManager.GetAppSetting(command.ServiceAccount + "Password");
            if (string.IsNullOrWhiteSpace(serviceAccount) || string.IsNullOrWhiteSpace(serviceAccountPassword))
            {
                throw new ArgumentException("Service account was not found or not configured correctly");
            }

            // Asks for a client for the Graph resource using delegated permissions built from the
            // service account's name and password.
            var client = await _o365AuthenticatedHttpClientFactory.GetHttpClientAsync(
                new DelegatePermissions(
                    AuthenticationVersions.Default,
                    ResourcePaths.Graph,
                    serviceAccount, serviceAccountPassword)
            );

            Task<HttpResponseMessage> httpClientTask;

            // Only these five verbs are sent; any other method that got past the safelist fails
            // here.
            switch (command.Method.ToLower().Trim())
            {
                case "get":
                    httpClientTask = client.GetAsync(command.Url);
                    break;
                case "post":
                    // A null Body is sent as an empty string; otherwise the JToken's ToString
                    // output becomes the JSON request body.
                    var postContent = new StringContent(command.Body?.ToString() ?? string.Empty, Encoding.UTF8, "application/json");
                    httpClientTask = client.PostAsync(command.Url, postContent);
                    break;
                case "put":
                    var putContent = new StringContent(command.Body?.ToString() ?? string.Empty, Encoding.UTF8, "application/json");
                    httpClientTask = client.PutAsync(command.Url, putContent);
                    break;
                case "patch":
                    // PATCH goes through a hand-built HttpRequestMessage, with the same body
                    // handling as post and put.
                    HttpRequestMessage requestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), command.Url)
                    {
                        Content = new StringContent(command.Body?.ToString() ?? string.Empty, Encoding.UTF8, "application/json")
                    };
                    httpClientTask = client.SendAsync(requestMessage);
                    break;
                case "delete":
                    httpClientTask = client.DeleteAsync(command.Url);
                    break;
                default:
                    throw new Exception("Invalid http method");
            }

            var responseMessage = await httpClientTask;

            // A failing Graph status comes out only as an exception carrying the reason phrase,
            // and the response body is not read.
            if (!responseMessage.IsSuccessStatusCode)
            {
                throw new Exception(responseMessage.ReasonPhrase);
            }

            var result = new Result
            {
                IsSuccessStatusCode = responseMessage.IsSuccessStatusCode,
                StatusCode = responseMessage.StatusCode,
                ReasonPhrase = responseMessage.ReasonPhrase,
            };

            if (responseMessage.Content != null)
            {
                result.Content = await responseMessage.Content.ReadAsStringAsync();
            }

            // Each response header becomes one Header, with several values joined by commas, so
            // the values "a" and "b" give "a,b". Content headers live on Content.Headers and are
            // not copied here.
            if (responseMessage.Headers.Any())
            {
                foreach (var headerValuePair in responseMessage.Headers.AsEnumerable())
                {
                    result.Headers.Add(new Result.Header
                    {
                        Key = headerValuePair.Key,
                        Value = headerValuePair.Value.Aggregate((a, b) => a + "," + b)
                    });

                }
            }

            return result;
        }

        /// <summary>
        /// The caller's input; ExecuteAsync rewrites Url and Method in place.
        /// </summary>
        public class Command : IFeatureCommand
        {
            public string Method { get; set; }
            public string Url { get; set; }
            public JToken Body { get; set; }
            public string ServiceAccount { get; set; }
        }

        public class Result : IFeatureResult
        {
            public bool IsSuccessStatusCode { get; set; }
            public string Content { get; set; }
            public HttpStatusCode StatusCode { get; internal set; }
            public string ReasonPhrase { get; set; }
            public List<Header> Headers { get; set; } = new List<Header>();

            public class Header
            {
                public string Key { get; set; }
                public string Value { get; set; }
            }
        }
    }
}
