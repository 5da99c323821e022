using System.Linq;
using GovernMetadata.BLL.V1.Infrastructure.EventPublishing;
using Meldevia365.BLL.IoC;
using Xunit;

namespace GovernMetadata.Tests
{
    public class ModuleStartTests
    {
        private static readonly string[] EventNames = { "ItemCreatedEvent", "ItemDeletedEvent", "ItemUpdatedEvent" };

        [Fact]
        public void Start_registers_the_event_services_and_fills_the_event_store()
        {
            Api.Get("events");

            Assert.IsType<EventInvoker>(Ioc.Resolve<IEventInvoker>());
            Assert.Equal(EventNames, Ioc.Resolve<IEventStore>().GetEventInfo().Select(x => x.EventName).OrderBy(x => x));
        }

        [Fact]
        public void Events_lists_the_event_names()
        {
            Assert.Equal(EventNames, Api.Get("events").Select(x => (string)x).OrderBy(x => x));
        }

        [Fact]
        public void Sample_gives_an_events_example_and_empty_text_for_an_unknown_name()
        {
            var sample = (string)Api.Get("events/samples/itemupdatedevent");

            Assert.Contains("\"oldValue\"", sample);
            Assert.Equal("", (string)Api.Get("events/samples/nosuchevent"));
        }
    }
}
