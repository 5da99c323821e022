/*
 * One event history entry as returned by GetEventHistory, with the creator resolved to a Principal
 * and EventData parsed from stored JSON; the internal setters limit who can fill in the first
 * three properties.
 */
using System;
using GovernMetadata.Model.Model;
using Newtonsoft.Json;

namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.EventHistory.Dto
{
    public class EventHistoryDto
    {
        public DateTimeOffset Created { get; internal set; }
        public Principal CreatedBy { get; internal set; }
        public string Comment { get; internal set; }
        public object EventData { get; set; }
        public int Id { get; set; }
    }
}
