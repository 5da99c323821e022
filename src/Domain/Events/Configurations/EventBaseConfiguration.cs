/*
 * Base type for event registration actions, plus the factory that turns a JSON configuration
 * string into the matching subclass. Parse reads the Action field, then deserializes the same text
 * again as HttpPostEventConfiguration or DoNothingEventConfiguration. The base Validate and
 * ExecuteAsync throw, so only subclass instances are meant to be used.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Events.Configurations
{
    public class EventBaseConfiguration
    {
        public string Action { get; set; }

        public virtual void Validate()
        {
            throw new NotImplementedException("Validate should not be called directly on EventBaseConfiguration");
        }

        public virtual Task<EventBaseConfigurationResult> ExecuteAsync(IEvent eventArgument)
        {
            throw new NotImplementedException("Execute should not be called directly on EventBaseConfiguration");
        }

        public static EventBaseConfiguration Parse(string configuration)
        {
            EventBaseConfiguration parsedConfiguration;
            try
            {
                // The first pass only reads Action. Malformed JSON text is rewrapped with the raw
                // configuration attached, and other deserializer exception types are not caught
                // here.
                parsedConfiguration = JsonConvert.DeserializeObject<EventBaseConfiguration>(configuration);
            }
            catch (JsonReaderException e)
            {
                throw new InvalidEventConfigurationException(e.Message, configuration);
            }
            // Matching is case-sensitive, so "httppost" falls to the default branch. A missing
            // Action, or a null result from JSON null input, lands in the null case.
            switch (parsedConfiguration?.Action)
            {
                case "HttpPost":
                    // Parse does not call Validate on the result.
                    return JsonConvert.DeserializeObject<HttpPostEventConfiguration>(configuration);
                case "DoNothing":
                    return JsonConvert.DeserializeObject<DoNothingEventConfiguration>(configuration);
                case null:
                    throw new InvalidEventConfigurationException(configuration);
                default:
                    throw new InvalidEventActionException(parsedConfiguration.Action);
            }
        }
    }
}
