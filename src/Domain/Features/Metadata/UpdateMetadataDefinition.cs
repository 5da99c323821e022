/*
 * Replaces the schema of an existing metadata definition, found by Id or else by internal name,
 * and logs the old state with the request. The internal name itself is never changed. A new schema
 * must keep the old schema's Type and pass validation, and is stored as camelCase JSON. With no
 * schema in the command, only the log entry is saved.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.Model;
using Meldevia365.BLL.Managers;
using Newtonsoft.Json;
using GovernMetadata.Model.Metadata.Schemas;
using GovernMetadata.Model.Exceptions;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class UpdateMetadataDefinition : IFeature<UpdateMetadataDefinition.Command, UpdateMetadataDefinition.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public UpdateMetadataDefinition(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // A positive Id takes precedence and InternalName is then ignored; with Id 0 or less
            // the name is matched ignoring case, so "ProjectCode" finds "projectcode". With
            // neither, the lookup is skipped and the not-found exception below reports both
            // values.
            GM_MetadataDefinition metadataDefinition = null;

            //first try to get the record by its Id
            if (command.Id > 0)
                metadataDefinition = await _container.GM_MetadataDefinition.FindAsync(command.Id);

            //no id was passed
            //now try by its internal name as passed
            else if (!string.IsNullOrWhiteSpace(command.InternalName))
                metadataDefinition = _container.GM_MetadataDefinition.FirstOrDefault(x => x.MetadataName.ToLower() == command.InternalName.ToLower());

            // Soft-deleted definitions are not excluded, so their schema can still be updated.
            if (metadataDefinition == null)
                throw new MetadataDefinitionNotFoundException(command.InternalName, command.Id);

            //add an entry to the changelog
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog()
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"MetadataDefinition updated: {JsonConvert.SerializeObject(metadataDefinition)} => {JsonConvert.SerializeObject(command)}"
            });

            // With a null Schema this block is skipped, but the save below still writes the log
            // entry.
            if (command.Schema != null)
            {
                //ensure type stays the same
                var schemaOld = SchemaParser.Parse(metadataDefinition.Schema);
                // The incoming object is serialized to JSON before parsing, as in
                // CreateMetadataDefinition, because the parser takes a string.
                var schemaNew = SchemaParser.Parse(JsonConvert.SerializeObject(command.Schema));
                
                // A definition's schema type is fixed once created; a change throws before the new
                // schema is validated or anything is saved.
                if (schemaOld.Type != schemaNew.Type)
                    throw new InvalidMetadataSchemaException("Schema type cannot be changed on existing metadata", schemaNew);

                //validate the new schema
                if (!schemaNew.IsValidSchema())
                    throw new InvalidMetadataSchemaException("Schema validation check failed", schemaNew);

                // The camelCase resolver writes property names with a lower-case first letter, so
                // a property named Label is stored as "label".
                var serializerSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                
                // What is stored is the parsed schema object serialized again, not the caller's
                // raw input, so only what that object exposes is kept.
                metadataDefinition.Schema = JsonConvert.SerializeObject(schemaNew, serializerSettings);
            }

            // The log entry and any schema change are committed together.
            await _container.SaveChangesAsync();

            return new Result()
            {
                Id = metadataDefinition.Id
            };
        }
        public class Command : IFeatureCommand
        {
            public int Id { get; set; }
            public string InternalName { get; set; }
            public object Schema { get; set; }
        }

        public class Result : IFeatureResult
        {
            public int Id { get; set; }
        }
    }
}
