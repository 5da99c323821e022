/*
 * A configuration action that does no work: validation accepts anything and execution reports
 * success at once, so a registration using it still leaves a success entry in event history.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Events.Configurations
{
    public class DoNothingEventConfiguration : EventBaseConfiguration
    {
        public override void Validate()
        {
        }

        public override Task<EventBaseConfigurationResult> ExecuteAsync(IEvent eventArgument)
        {
            return Task.FromResult(new EventBaseConfigurationResult()
            {
                Success = true,
                Message = "'Do nothing' configuration executed"
            });
        }
    }
}
