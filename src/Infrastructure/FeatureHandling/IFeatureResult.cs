/*
 * A marker interface with no members, which result types implement.
 */
namespace GovernMetadata.BLL.V1.Infrastructure.FeatureHandling
{
    public interface IFeatureResult
    {
    }
}
