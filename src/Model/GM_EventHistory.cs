/*
 * Entity recording one event on an item: the registration and item ids, when and by whom, a
 * comment and the event data as text.
 */
using System;

namespace GovernMetadata.Model
{
    public class GM_EventHistory
    {
        public int Id { get; set; }
        public int EventRegistrationId { get; set; }
        public int ItemId { get; set; }
        public DateTimeOffset Created { get; set; }
        public int CreatedBy { get; set; }
        public string Comment { get; set; }
        public string EventData { get; set; }
    }
}
