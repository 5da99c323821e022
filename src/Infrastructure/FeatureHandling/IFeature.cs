/*
 * A feature asynchronously turns a command into a result; TCommand is contravariant.
 */
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public interface IFeature<in TCommand, TResult>
    {
        Task<TResult> ExecuteAsync(TCommand command);
    }
}
