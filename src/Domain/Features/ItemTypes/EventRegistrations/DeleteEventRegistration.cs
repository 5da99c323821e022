/*
 * Deletes an event registration by id. The registration is found first, and a missing id throws
 * before anything changes. An admin change log entry holding the registration serialized as JSON
 * is queued, and then the entity is marked for removal. One SaveChangesAsync commits both, and an
 * empty Result is returned.
 */
using GovernMetadata.BLL.V1.Domain.Exceptions;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using GovernMetadata.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations
{
    public class DeleteEventRegistration : IFeature<DeleteEventRegistration.Command, DeleteEventRegistration.Result>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;
         
        public DeleteEventRegistration(GovernMetadataContainer container, 
                                       IPrincipalManager principalManager) 
        {
            _container = container;
            _principalManager = principalManager;
        }

        public async Task<Result> ExecuteAsync(Command command)
        {
            GM_EventRegistration eventRegistration = await _container.GM_EventRegistration.FindAsync(command.Id);

            if (eventRegistration == null)
                throw new EventRegistrationNotFoundException(command.Id);

            // The log entry is built before Remove, while the entity still holds its current
            // values for serialization.
            _container.GM_AdminChangeLog.Add(new GM_AdminChangeLog
            {
                Created = DateTimeOffset.UtcNow,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                Comment = $"Eventregistration deleted: Id {eventRegistration.Id} {JsonConvert.SerializeObject(eventRegistration)}",
            });

            // Remove only marks the entity; the row disappears when SaveChangesAsync runs.
            _container.GM_EventRegistration.Remove(eventRegistration);

            await _container.SaveChangesAsync();

            return new Result();
        }

        public class Command : IFeatureCommand
        {
            /// <summary>
            /// JsonIgnore means the id is not taken from a JSON body and has to be set by the
            /// caller.
            /// </summary>
            [JsonIgnore]
            public int Id { get; set; }
        }

        public class Result : IFeatureResult
        {

        }
    }
}
