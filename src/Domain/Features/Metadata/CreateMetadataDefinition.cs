/*
 * Creates a metadata definition from a label and a schema object and records the action in the
 * admin change log. The internal name is derived from the label and must be unique ignoring case;
 * the schema is turned back into JSON, parsed and validated. The definition and the log entry are
 * written by a single SaveChangesAsync, so if a check throws first, this call saves neither.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.Model;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Utilities;
using Newtonsoft.Json;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Exceptions;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class CreateMetadataDefinition : IFeature<CreateMetadataDefinition.Command, CreateMetadataDefinition.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public CreateMetadataDefinition(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            //make sure internal name is unique
            string internalName = command.Label.MakeValidSharePointUrlPart();
            // Both sides are lower-cased, so a label producing "projectcode" clashes with an
            // existing "ProjectCode". Deleted rows are not filtered out, so a soft-deleted
            // definition's name still blocks reuse.
            if (_container.GM_MetadataDefinition.FirstOrDefault(x => x.MetadataName.ToLower() == internalName.ToLower()) != null)
                throw new MetadataDefinitionAlreadyExistsException(internalName);

            //add an entry to the changelog
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog()
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"MetadataDefinition created: {JsonConvert.SerializeObject(command)}"
            });

            //parse the schema & validate it
            var schema = SchemaParser.Parse(JsonConvert.SerializeObject(command.Schema));
            // Schema arrives as an arbitrary object, so it is serialized back to JSON to give the
            // parser a string; a schema that parses but fails IsValidSchema is rejected together
            // with the parsed result.
            if (!schema.IsValidSchema())
                throw new InvalidMetadataSchemaException("Schema validation check failed", schema);

            //create the definition and add it to the database
            var metadataDefinition = GM_MetadataDefinition.Create(internalName, schema);
            _container.GM_MetadataDefinition.Add(metadataDefinition);
            // Saves the change log entry and the new definition together; the result is read
            // afterwards so Id holds the value from the save.
            await _container.SaveChangesAsync();

            return new Result()
            {
                Id = metadataDefinition.Id,
                InternalName = metadataDefinition.MetadataName
            };
        }
        public class Command : IFeatureCommand
        {
            public string Label { get; set; }
            /// <summary>
            /// Any JSON-serializable shape is accepted here; its structure is checked only by the
            /// parser and IsValidSchema.
            /// </summary>
            public object Schema { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
            public string InternalName { get; set; }
        }
    }
}
