/*
 * Reverses a soft delete by clearing a definition's Deleted flag and logging its serialized state
 * before the change, saving both together. Bindings removed by DeleteMetadataDefinition are not
 * restored, so the definition reappears in GetAllMetadataDefinition but not in an item type's list
 * until it is bound again.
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
    public class UndeleteMetadataDefinition : IFeature<UndeleteMetadataDefinition.Command, UndeleteMetadataDefinition.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public UndeleteMetadataDefinition(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            // There is no check that the definition was deleted; undeleting an active one still
            // writes a log entry.
            GM_MetadataDefinition metadataDefinition = await _container.GM_MetadataDefinition.FirstOrDefaultAsync(x => x.Id == command.Id);
            if (metadataDefinition == null)
                throw new MetadataDefinitionNotFoundException(command.Id);

            //add an entry to the changelog
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog()
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"MetadataDefinition undeleted: {JsonConvert.SerializeObject(metadataDefinition)}"
            });

            //mark as not deleted
            metadataDefinition.Deleted = false;

            // The flag change and the log entry are committed together.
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
