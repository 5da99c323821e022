/*
 * Reports the schema type names that SchemaParser knows, without touching the database. The
 * synchronous result is wrapped in Task.FromResult to fit the asynchronous IFeature signature.
 */
using GovernMetadata.BLL.V1.Domain.Features.Metadata.Schemas.GetValidTypes;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model.Metadata.Schemas;
using System.Threading.Tasks;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata.Schemas.GetValidTypes
{
    public class GetValidTypes : IFeature<GetValidTypes.Query, GetValidTypes.Result>
    {
        public async Task<Result> ExecuteAsync(Query command)
        {
            return await Task.FromResult(new Result()
            {
                ValidTypes = SchemaParser.GetSchemaTypes()
            });
        }

        public class Query : IFeatureCommand
        {
          
        }

        public class Result : IFeatureResult
        {
            /// <summary>
            /// A public field rather than a property; Json.NET serializes public fields by default,
            /// so it still appears in the output.
            /// </summary>
            public System.Collections.Generic.IEnumerable<string> ValidTypes;
        }
    }
}
