using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public interface IFeature<in IFeatureCommand, IFeatureResult>
    {
        Task<IFeatureResult> ExecuteAsync(IFeatureCommand command);
    }
}
