/*
 * Signals an unusable event configuration; every constructor stores it in Data under
 * "Configuration".
 */
using GovernMetadata.BLL.V1.Domain.Events.Configurations;
using Newtonsoft.Json;
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidEventConfigurationException : Exception
    {
        public InvalidEventConfigurationException(string configuration) : base($"Invalid event configuration {configuration}")
        {
            Data.Add("Configuration", configuration);
        }

        /// <summary>
        /// Appends the raw configuration text after the message, separated by a space.
        /// </summary>
        public InvalidEventConfigurationException(string message, string configuration) : base($"{message} {configuration}")
        {
            Data.Add("Configuration", configuration);
        }

        /// <summary>
        /// Serializes the object into the message, but Data holds the object itself, not its JSON.
        /// </summary>
        public InvalidEventConfigurationException(string message, EventBaseConfiguration configuration) : base($"{message} {JsonConvert.SerializeObject(configuration)}")
        {
            Data.Add("Configuration", configuration);
        }
    }
}
