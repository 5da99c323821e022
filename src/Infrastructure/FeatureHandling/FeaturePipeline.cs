using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public class FeaturePipeline
    {
        private List<IFeaturePipelineBehavior> _featurePipelineBehaviors = new List<IFeaturePipelineBehavior>();

        public void AddBehavior(IFeaturePipelineBehavior pipelineBehavior)
        {
            _featurePipelineBehaviors.Add(pipelineBehavior);
        }

        public async Task<TResult> ExecuteAsync<TCommand, TResult>(IFeature<TCommand, TResult> feature, TCommand command)
            where TCommand : IFeatureCommand
            where TResult : IFeatureResult
        {
            _featurePipelineBehaviors.ForEach(async x => await x.ExecutingAsync(command));

            TResult result = default(TResult);

            try
            {
                var featureResult = await feature.ExecuteAsync(command);
                result = featureResult;

                _featurePipelineBehaviors.ForEach(async x => await x.ExecutedAsync(command, result));
            }
            catch (Exception ex)
            {
                ex = ex.InnerException ?? ex;

                _featurePipelineBehaviors.ForEach(async x => await x.OnErrorAsync(command, ex));
                throw;
            }

            return result;
        }

    }
}
