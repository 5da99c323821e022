/*
 * Runs every enabled action registered for an event on the item's type and records one history
 * entry per action. HandleAsync loads the item with its type's registrations, filters them by the
 * event's class name, then parses and executes each configuration in turn. AddToEventHistory
 * queues a history row, and the SaveChangesAsync that follows persists it. Registrations are
 * awaited one after another, never in parallel.
 */
using GovernMetadata.Model;
using GovernMetadata.Model.Model;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using GovernMetadata.BLL.V1.Domain.Events.Configurations;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using GovernMetadata.BLL.V1.Domain.Exceptions;
using Newtonsoft.Json;
using Meldevia365.BLL.Managers;

namespace GovernMetadata.BLL.V1.Domain.Events.Handlers
{
    public class GenericEventHandler : IEventHandler<IEvent>
    {
        private GovernMetadataContainer _container;
        private IPrincipalManager _principalManager;

        public GenericEventHandler(GovernMetadataContainer container, IPrincipalManager principalManager)
        {
            _container = container;
            _principalManager = principalManager;
        }
        public async Task HandleAsync(IEvent eventArgument)
        {
            // Eager-loads the type and its registrations so the filter below works on data that is
            // already loaded.
            var item = await _container.GM_Item.Include(x => x.ItemType)
                .Include(x => x.ItemType.EventRegistrations)
                .FirstOrDefaultAsync(x => x.Id == eventArgument.ItemId);
            if (item == null)
                throw new ItemNotFoundException(eventArgument.ItemId);

            // The match uses the runtime class name, so an ItemCreatedEvent selects registrations
            // whose EventName is exactly "ItemCreatedEvent"; the comparison is case-sensitive and
            // runs in memory.
            var eventRegistrations = item.ItemType.EventRegistrations.Where(x => x.EventName == eventArgument.GetType().Name && x.Enabled).ToList();
            foreach (var eventRegistration in eventRegistrations)
            {
                // Errors are caught per registration, so a failing action still gets a history row
                // and the loop goes on.
                try
                {
                    var configurationResult = await EventBaseConfiguration.Parse(eventRegistration.Configuration).ExecuteAsync(eventArgument);
                    if (configurationResult.Success)
                        AddToEventHistory(eventArgument, eventRegistration, "Success");
                    else
                        AddToEventHistory(eventArgument, eventRegistration, "Error: " + configurationResult.Message);
                }
                catch (InvalidEventActionException)
                {
                    // This catch must stay before the general one, which would otherwise take the
                    // action error.
                    AddToEventHistory(eventArgument, eventRegistration, "Unknown action: " + eventRegistration.Configuration);
                }
                catch (Exception exc)
                {
                    AddToEventHistory(eventArgument, eventRegistration, "Exception: " + exc.Message);
                }

                // Saving inside the loop commits each history row before the next action runs.
                await _container.SaveChangesAsync();
            }
        }

        private void AddToEventHistory(IEvent eventArgument, GM_EventRegistration eventRegistration, string message)
        {
            _container.GM_EventHistory.Add(new GM_EventHistory
            {
                Created = DateTimeOffset.UtcNow,
                EventRegistrationId = eventRegistration.Id,
                CreatedBy = _principalManager.GetCurrentPrincipal().PrincipalID,
                ItemId = eventArgument.ItemId,
                Comment = message,
                EventData = JsonConvert.SerializeObject(eventArgument)
            });
        }
    }
}
