/*
 * Exposes the item-type REST endpoints: item types themselves, their event registrations with
 * event history, and their metadata definitions. Every action follows the same path. It resolves a
 * feature object from the Ioc container, builds that feature's Query or Command from route values
 * and any body, and runs it through the controller's FeaturePipeline. It then returns the
 * feature's Result or unwraps one property of it. The pipeline is built once per controller
 * instance in the constructor and used by every action. Route ids are written onto bound commands
 * before execution, replacing any id sent in the body.
 */
using Meldevia365.BLL.Attributes;
using Meldevia365.BLL.Objects;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.Dto;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.EventHistory;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Get;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Get.Dto;
using GovernMetadata.BLL.V1.Domain.Features.Metadata;
using GovernMetadata.BLL.V1.Domain.Features.ItemTypes.Metadatadefinitions;
using GovernMetadata.BLL.V1.Domain.PipelineBehaviors;
using GovernMetadata.BLL.V1.Infrastructure.FeatureHandling;
using System.Threading.Tasks;
using System.Web.Http;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace GovernMetadata.BLL.V1.Controllers
{
    [RoutePrefix("api/meldevia/governmetadata/v1/itemtypes")]
    [APIVersion("GovernMetadata", "1.0.0.0", true, false, "ShowGovernMetadataModule")]
    public class ItemTypesController : ApiController
    {
        /// <summary>
        /// Shared by every action of this instance; the constructor creates it and adds its
        /// behavior, so it is ready before any action runs.
        /// </summary>
        private FeaturePipeline _featurePipeline;

        public ItemTypesController(ILogger logger)
        {
            // The LogRequestPipelineBehavior added next, built from the injected logger, joins the
            // pipeline that every action below executes through.
            _featurePipeline = new FeaturePipeline();
            _featurePipeline.AddBehavior(new LogRequestPipelineBehavior(logger));
        }

        [HttpGet]
        [Route()]
        public async Task<IEnumerable<ItemTypeDto>> GetAll()
        {
            // The query carries no parameters, and only the ItemTypes collection is returned to
            // the caller, not the Result wrapper.
            var feature = Ioc.Resolve<GetAllItemTypes>();
            var result = await _featurePipeline.ExecuteAsync<GetAllItemTypes.Query, GetAllItemTypes.Result>(feature, new GetAllItemTypes.Query());
            return result.ItemTypes;
        }

        [HttpGet]
        [Route("{itemTypeId}")]
        public async Task<ItemTypeDto> GetSingle(int itemTypeId)
        {
            var feature = Ioc.Resolve<GetSingleItemType>();
            // The route value becomes the query Id; whatever ItemType the result holds is
            // returned, with no check here for a missing item type.
            var result = await _featurePipeline.ExecuteAsync<GetSingleItemType.Query, GetSingleItemType.Result>(feature, new GetSingleItemType.Query { Id = itemTypeId });
            return result.ItemType;
        }

        [HttpPost]
        [Route()]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<CreateItemType.Result> Create(CreateItemType.Command command)

        {
            var feature = Ioc.Resolve<CreateItemType>();
            return await _featurePipeline.ExecuteAsync<CreateItemType.Command, CreateItemType.Result>(feature, command);
        }

        [HttpPut]
        [Route("{itemTypeId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<UpdateItemType.Result> Update(int itemTypeId, UpdateItemType.Command command)
        {
            // The route id replaces any Id given in the body, so the URL decides which item type
            // is updated; if no body is bound, command is null and this assignment throws.
            command.Id = itemTypeId;
            var feature = Ioc.Resolve<UpdateItemType>();
            return await _featurePipeline.ExecuteAsync<UpdateItemType.Command, UpdateItemType.Result>(feature, command);
        }

        [HttpDelete]
        [Route("{itemTypeId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<DeleteItemType.Result> Delete(int itemTypeId)
        {
            var feature = Ioc.Resolve<DeleteItemType>();
            // No body is read; the command is built from the route id alone.
            return await _featurePipeline.ExecuteAsync<DeleteItemType.Command, DeleteItemType.Result>(feature, new DeleteItemType.Command
            {
                Id = itemTypeId
            });
        }

        [HttpGet]
        [Route("{itemTypeId}/eventregistrations")]
        public async Task<IEnumerable<EventRegistrationDto>> GetAllEventRegistrations(int itemTypeId)
        {
            var feature = Ioc.Resolve<GetAllEventRegistrations>();
            // Registrations are selected by the item type from the route, and only the
            // Registrations collection is returned.
            var result = await _featurePipeline.ExecuteAsync<GetAllEventRegistrations.Query, GetAllEventRegistrations.Result>(feature, new GetAllEventRegistrations.Query { ItemTypeId = itemTypeId });
            return result.Registrations;
        }

        [HttpGet]
        [Route("{itemTypeId}/eventregistrations/{registrationId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<EventRegistrationDto> GetSingleEventRegistration(int itemTypeId, int registrationId)
        {
            // No single-registration feature is called: the full list for the item type is fetched
            // through the action above, which runs the pipeline again, and is then searched in
            // memory.
            var registrations = await GetAllEventRegistrations(itemTypeId);
            // FirstOrDefault gives null when no registration with this id belongs to the item
            // type; for example, registrationId 7 under an item type whose registrations are 3 and
            // 5 returns null.
            var registration = registrations.FirstOrDefault(x => x.Id == registrationId);
            return registration;
        }

        [HttpPost]
        [Route("{itemTypeId}/eventregistrations")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<CreateEventRegistration.Result> CreateEventRegistration(int itemTypeId, CreateEventRegistration.Command command)
        {
            // The route's item type id replaces the body's ItemTypeId, tying the new registration
            // to the item type in the URL.
            command.ItemTypeId = itemTypeId;
            var feature = Ioc.Resolve<CreateEventRegistration>();
            return await _featurePipeline.ExecuteAsync<CreateEventRegistration.Command, CreateEventRegistration.Result>(feature, command);
        }

        [HttpPut]
        [Route("{itemTypeId}/eventregistrations/{registrationId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<UpdateEventRegistration.Result> UpdateEventRegistration(int registrationId, UpdateEventRegistration.Command command)
        {
            // Only the registration id from the route is copied onto the command; the {itemTypeId}
            // segment is matched by the route but is not bound to a parameter or passed on.
            command.Id = registrationId;
            var feature = Ioc.Resolve<UpdateEventRegistration>();
            return await _featurePipeline.ExecuteAsync<UpdateEventRegistration.Command, UpdateEventRegistration.Result>(feature, command);
        }

        [HttpDelete]
        [Route("{itemTypeId}/eventregistrations/{registrationId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<DeleteEventRegistration.Result> DeleteEventRegistration(int registrationId)
        {
            // As with update, only registrationId reaches the command; the item type segment of
            // the URL is not used.
            var feature = Ioc.Resolve<DeleteEventRegistration>();
            return await _featurePipeline.ExecuteAsync<DeleteEventRegistration.Command, DeleteEventRegistration.Result>(feature, new DeleteEventRegistration.Command
            {
                Id = registrationId
            });
        }


        [HttpGet]
        [Route("{itemTypeId}/eventregistrations/{registrationId}/history")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<GetEventHistory.Result> GetEventHistory(int itemTypeId, int registrationId, int skip = 0, int take = 10)
        {
            // skip and take come from the query string with defaults 0 and 10 and are passed on
            // unchanged, with no bounds applied here. Both parent ids from the route go onto the
            // query.
            var feature = Ioc.Resolve<GetEventHistory>();
            return await _featurePipeline.ExecuteAsync<GetEventHistory.Query, GetEventHistory.Result>(feature, new GetEventHistory.Query
            {
                ItemTypeId = itemTypeId,
                EventRegistrationId = registrationId,
                Skip = skip,
                Take = take
            });
        }

        [HttpPost]
        [Route("{itemTypeId}/eventregistrations/{registrationId}/history/{historyId}/actions/Repeat")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<ActionRepeatEventHistory.Result> RepeatHistory(int itemTypeId, int registrationId, int historyId)
        {
            var feature = Ioc.Resolve<ActionRepeatEventHistory>();
            // The history entry is identified by all three route ids together; no body is read.
            return await _featurePipeline.ExecuteAsync<ActionRepeatEventHistory.Command, ActionRepeatEventHistory.Result>(feature, new ActionRepeatEventHistory.Command
            {
                ItemTypeId = itemTypeId,
                EventRegistrationId = registrationId,
                EventHistoryId = historyId
            });
        }

        [HttpGet]
        [Route("{itemTypeId}/metadatadefinitions")]
        public async Task<IEnumerable<ListMetadataDefinitions.Result.MetadataDefinitionDto>> GetMetadataDefinition(int itemTypeId)
        {
            var feature = Ioc.Resolve<ListMetadataDefinitions>();
            // Only the Metadata collection of the result is returned to the caller.
            var result = await _featurePipeline.ExecuteAsync<ListMetadataDefinitions.Query, ListMetadataDefinitions.Result>(feature, new ListMetadataDefinitions.Query { ItemTypeId = itemTypeId });
            return result.Metadata;
        }

        [HttpPost]
        [Route("{itemTypeId}/metadatadefinitions")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<AddMetadataDefinition.Result> AddMetadataDefinition(int itemTypeId, AddMetadataDefinition.Command command)
        {
            // The URL's item type id replaces any ItemTypeId sent in the body.
            command.ItemTypeId = itemTypeId;
            var feature = Ioc.Resolve<AddMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<AddMetadataDefinition.Command, AddMetadataDefinition.Result>(feature, command);
        }

        [HttpPut]
        [Route("{itemTypeId}/metadatadefinitions/{metadataId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<UpdateMetadataBinding.Result> UpdateMetadataBinding(int itemTypeId, int metadataId, UpdateMetadataBinding.Command command)
        {
            // Both route ids overwrite the body's values, so the URL alone chooses which binding
            // is changed.
            command.ItemTypeId = itemTypeId;
            command.MetadataId = metadataId;
            var feature = Ioc.Resolve<UpdateMetadataBinding>();
            return await _featurePipeline.ExecuteAsync<UpdateMetadataBinding.Command, UpdateMetadataBinding.Result>(feature, command);
        }

        [HttpDelete]
        [Route("{itemTypeId}/metadatadefinitions/{metadataId}")]
        [MeldeviaRoleMembersOnly(MeldeviaRole.ReadOnlyLibraryAdministrators)]
        public async Task<RemoveMetadataDefinition.Result> RemoveMetadataDefinition(int itemTypeId, int metadataId)
        {
            // The command is built entirely from route values; no body is read for the removal.
            var command = new RemoveMetadataDefinition.Command
            {
                ItemTypeId = itemTypeId,
                MetadataId = metadataId
            };
            var feature = Ioc.Resolve<RemoveMetadataDefinition>();
            return await _featurePipeline.ExecuteAsync<RemoveMetadataDefinition.Command, RemoveMetadataDefinition.Result>(feature, command);
        }
    }
}
