/*
 * Outcome of one configuration execution: a success flag and a status message.
 */
namespace GovernMetadata.BLL.V1.Domain.Events.Configurations
{
    public class EventBaseConfigurationResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
