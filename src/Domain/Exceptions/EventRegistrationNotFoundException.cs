/*
 * Signals a missing event registration, putting its id both in the message and in Data under
 * "EventRegistrationId".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class EventRegistrationNotFoundException : Exception
    {
        public EventRegistrationNotFoundException(int eventRegistrationId) : base($"EventRegistration not found with id {eventRegistrationId}")
        {
            Data.Add("EventRegistrationId", eventRegistrationId);
        }
    }
}
