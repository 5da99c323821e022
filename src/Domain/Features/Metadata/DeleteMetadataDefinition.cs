/*
 * Soft-deletes a metadata definition: it sets its Deleted flag, removes every item-type binding to
 * it, and logs its state from before the change. The row itself stays, so
 * UndeleteMetadataDefinition can clear the flag, but the removed bindings are gone and undelete
 * does not recreate them. All changes are written in one SaveChangesAsync.
 */
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.Model;
using Meldevia365.BLL.Managers;
using System;
using Newtonsoft.Json;

namespace GovernMetadata.BLL.V1.Domain.Features.Metadata
{
    public class DeleteMetadataDefinition : IFeature<DeleteMetadataDefinition.Command, DeleteMetadataDefinition.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public DeleteMetadataDefinition(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // Deleted rows are not excluded, so deleting an already deleted definition succeeds
            // again and adds another log entry.
            GM_MetadataDefinition metadataDefinition = await _container.GM_MetadataDefinition.FirstOrDefaultAsync(x => x.Id == command.Id);
            if (metadataDefinition == null)
                throw new MetadataDefinitionNotFoundException(command.Id);

            //add an entry to the changelog
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog()
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"MetadataDefinition deleted: {JsonConvert.SerializeObject(metadataDefinition)}"
            });

            //mark as deleted
            metadataDefinition.Deleted = true;
            // Bindings are loaded and marked for removal one by one; the rows are deleted only at
            // the save below, after which ListMetadataDefinitions no longer returns this
            // definition for any item type.
            foreach (GM_ItemTypeMetadataDefinitionBinding binding in await _container.GM_ItemTypeMetadataDefinitionBinding.Where(x => x.MetadataDefinition.Id.Equals(metadataDefinition.Id)).ToListAsync())
            {
                _container.GM_ItemTypeMetadataDefinitionBinding.Remove(binding);
            }

            // The flag, the binding removals and the log entry are committed together.
            await _container.SaveChangesAsync();

            return new Result();
        }
        public class Command : IFeatureCommand
        {
            public int Id { get; set; }
        }

        public class Result : IFeatureResult
        {
        }
    }
}
