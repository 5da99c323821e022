/*
 * Runs a feature with hooks from each added behavior around it, in the order the behaviors were
 * added: ExecutingAsync before the feature, ExecutedAsync after it succeeds and OnErrorAsync when
 * it fails.
 */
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
            // These hooks run outside the try, so an exception here skips both the feature and the
            // error hooks.
            foreach (var x in _featurePipelineBehaviors) await x.ExecutingAsync(command);

            TResult result = default(TResult);

            try
            {
                result = await feature.ExecuteAsync(command);

                foreach (var x in _featurePipelineBehaviors) await x.ExecutedAsync(command, result);
            }
            catch (Exception ex)
            {
                // Behaviors are given the inner exception when there is one, while throw; rethrows
                // the exception that was caught.
                ex = ex.InnerException ?? ex;

                foreach (var x in _featurePipelineBehaviors) await x.OnErrorAsync(command, ex);
                throw;
            }

            return result;
        }

    }
}
