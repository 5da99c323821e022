/*
 * Logs the start, completion and failure of each feature run in a FeaturePipeline this behavior is
 * added to. It names each run by the command's runtime type and passes the command itself to the
 * injected ILogger.
 */
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;

namespace GovernMetadata.BLL.V1.Domain.PipelineBehaviors
{
    public class LogRequestPipelineBehavior : PipelineBaseBehavior
    {
        private ILogger _logger;

        public LogRequestPipelineBehavior(ILogger logger)
        {
            _logger = logger;
        }

        public override Task ExecutingAsync(IFeatureCommand command)
        {
            var commandType = command.GetType();
            _logger.Info($"Executing {commandType.Name}", command);

            return Task.CompletedTask;
        }

        public override Task ExecutedAsync(IFeatureCommand command, IFeatureResult result)
        {
            var commandType = command.GetType();
            // The result is not logged; only the command goes with the message.
            _logger.Info($"Executed {commandType.Name}", command);

            return Task.CompletedTask;
        }

        public override Task OnErrorAsync(IFeatureCommand command, System.Exception ex)
        {
            var commandType = command.GetType();
            _logger.Error($"Error {commandType.Name}", ex, command);

            // After logging, defers to the base implementation, which completes at once.
            return base.OnErrorAsync(command, ex);
        }
    }
}
