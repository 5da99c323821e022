/*
 * Shape of one event registration as returned by GetAllEventRegistrations; Configuration holds the
 * parsed configuration object rather than the stored JSON text.
 */
namespace GovernMetadata.BLL.V1.Domain.Features.ItemTypes.EventRegistrations.Dto
{
    public class EventRegistrationDto
    {
        public string Name { get; set; }
        public string EventName { get; set; }
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public object Configuration { get; set; }
    }
}
