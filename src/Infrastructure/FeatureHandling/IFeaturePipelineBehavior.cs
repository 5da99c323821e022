/*
 * Behaviours added to a FeaturePipeline, as the controllers do for request logging, get the
 * command, any exception and the result here.
 */
using System;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public interface IFeaturePipelineBehavior
    {
        Task ExecutingAsync(IFeatureCommand command);
        Task OnErrorAsync(IFeatureCommand command, Exception ex);
        Task ExecutedAsync(IFeatureCommand command, IFeatureResult result);
    }
}
