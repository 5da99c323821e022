/*
 * Configuration action that posts the triggering event as JSON to a configured HTTPS address and
 * turns the HTTP response into a result.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Meldevia365.BLL.Utilities;

namespace GovernMetadata.BLL.V1.Domain.Events.Configurations
{
    public class HttpPostEventConfiguration : EventBaseConfiguration
    {
        public string Url { get; set; }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(Url) || !Url.ToLower().StartsWith("https://"))
                throw new InvalidEventConfigurationException("HttpPost action must contain 'url' starting with 'https://'");
        }

        public override async Task<EventBaseConfigurationResult> ExecuteAsync(IEvent eventArgument)
        {
            var httpClient = HttpClientUtility.GetSharedHttpClient();
            // Uses the shared client and the IEvent argument as given. Network failures reach the
            // caller as exceptions.
            var httpResponse = await httpClient.PostAsJsonAsync(Url, eventArgument);
            
            var result = new EventBaseConfigurationResult();
            // Any 2xx status counts as success, and the message reads like "NotFound - Not Found".
            result.Success = httpResponse.IsSuccessStatusCode;
            result.Message = $"{httpResponse.StatusCode} - {httpResponse.ReasonPhrase}";

            httpResponse.Dispose();

            return result;
        }
    }
}
