/*
 * Gives every pipeline hook a default that does nothing, so a behavior overrides only the stages
 * it needs, as LogRequestPipelineBehavior does; each default returns an already completed task.
 */
using System;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public abstract class PipelineBaseBehavior : IFeaturePipelineBehavior
    {
        public virtual Task ExecutedAsync(IFeatureCommand command, IFeatureResult result)
        {
            return Task.CompletedTask;
        }

        public virtual Task ExecutingAsync(IFeatureCommand command)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnErrorAsync(IFeatureCommand command, Exception ex)
        {
            return Task.CompletedTask;
        }
    }
}
