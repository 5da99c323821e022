/*
 * Read-only Web API endpoints over the injected IEventStore: one lists the names of known events,
 * the other returns the schema example for a single event name. The two actions read different
 * store methods, GetEventInfo and GetEventDescriptions.
 */
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Meldevia365.BLL.Attributes;
using Meldevia365.BLL.Utilities;

namespace GovernMetadata.BLL.V1.Controllers
{
    [RoutePrefix("api/meldevia/governmetadata/v1/events")]
    [APIVersion("GovernMetadata", "1.0.0.0", true, false, "ShowGovernMetadataModule")]
    public class EventsController : ApiController
    {
        private IEventStore _eventStore;

        public EventsController(IEventStore eventStore)
        {
            _eventStore = eventStore;
        }

        [Route]
        [HttpGet]
        public IEnumerable<string> GetAll()
        {
            return _eventStore.GetEventInfo().Select(x => x.EventName);
        }

        [Route("samples/{eventname}")]
        [HttpGet]
        public string GetSample(string eventname)
        {
            // The name match ignores case through ToLower on both sides, so "itemcreatedevent"
            // finds "ItemCreatedEvent"; the first match wins.
            var result = _eventStore.GetEventDescriptions().FirstOrDefault(x => x.EventName.ToLower() == eventname.ToLower());

            if (result != null)
                return result.SchemaExample;

            // An unknown name yields an empty string rather than an error status.
            return string.Empty;
        }
    }
}
