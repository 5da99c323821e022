/*
 * Tests the event-registration endpoints of an item type: listing and reading, creation refusals,
 * replacement, deletion, paged run history, repeating a recorded run, and which registrations item
 * events trigger. Each test creates its own item type, so its lists start empty even though the
 * store is shared. Runs are checked through the history's Comment: DoNothing registrations record
 * "Success", while runs that post to ClosedHttpsPort are expected to record an exception.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace GovernMetadata.Tests
{
    public class EventRegistrationsTests
    {
        /// <summary>
        /// The refusal test shows that an http url is refused for HttpPost, so the hook url must
        /// use https.
        /// </summary>
        private const string ClosedHttpsPort = "https://127.0.0.1:1/hook";

        [Fact]
        public void Registrations_are_listed_and_read()
        {
            var id = Api.CreateItemType();
            var doNothing = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });
            var post = Api.CreateRegistration(id, "ItemDeletedEvent", new { action = "HttpPost", url = ClosedHttpsPort }, enabled: false);

            // A disabled registration is still listed, and the list follows creation order.
            Assert.Equal(new[] { doNothing, post }, Api.Get($"itemtypes/{id}/eventregistrations").Select(x => (int)x["Id"]));
            var read = Api.Get($"itemtypes/{id}/eventregistrations/{post}");
            Assert.Equal("ItemDeletedEvent", (string)read["EventName"]);
            Assert.False((bool)read["Enabled"]);
            // Configuration keys come back in PascalCase (Url, Action), although they were sent as
            // url and action.
            Assert.Equal(ClosedHttpsPort, (string)read["Configuration"]["Url"]);
        }

        [Fact]
        public void Create_refuses_an_unknown_event_or_item_type_and_a_bad_configuration()
        {
            var id = Api.CreateItemType();
            // Fixes name and enabled, so each call varies only the event and the configuration.
            string Refused(int itemTypeId, string eventName, object configuration) =>
                Api.Refused(HttpMethod.Post, $"itemtypes/{itemTypeId}/eventregistrations", new { name = "x", enabled = true, eventName, configuration });

            // ItemMovedEvent is not one of the events the module accepts.
            Assert.StartsWith("InvalidEventException:", Refused(id, "ItemMovedEvent", new { action = "DoNothing" }));
            Assert.StartsWith("ItemTypeNotFoundException:", Refused(999999, "ItemCreatedEvent", new { action = "DoNothing" }));
            // HttpPost with a plain http url is refused as a bad configuration.
            Assert.StartsWith("InvalidEventConfigurationException:", Refused(id, "ItemCreatedEvent", new { action = "HttpPost", url = "http://127.0.0.1:1/hook" }));
            // A configuration without an action is also reported as a configuration error, not as
            // an action error.
            Assert.StartsWith("InvalidEventConfigurationException:", Refused(id, "ItemCreatedEvent", new { url = ClosedHttpsPort }));
            // An action the module does not know, such as SendMail, gets its own exception.
            Assert.StartsWith("InvalidEventActionException:", Refused(id, "ItemCreatedEvent", new { action = "SendMail" }));
            // None of the refused creations left a registration behind.
            Assert.Empty(Api.Get($"itemtypes/{id}/eventregistrations"));
        }

        [Fact]
        public void Update_replaces_a_registration()
        {
            var id = Api.CreateItemType();
            var registration = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });

            // The PUT replaces the name, the enabled flag, the event and the configuration
            // together.
            Api.Put($"itemtypes/{id}/eventregistrations/{registration}", new { name = "renamed", enabled = false, eventName = "ItemUpdatedEvent", configuration = new { action = "HttpPost", url = ClosedHttpsPort } });

            var read = Api.Get($"itemtypes/{id}/eventregistrations/{registration}");
            Assert.Equal("renamed", (string)read["Name"]);
            Assert.Equal("ItemUpdatedEvent", (string)read["EventName"]);
            Assert.Equal("HttpPost", (string)read["Configuration"]["Action"]);
            // The body lacks name and enabled, yet the refusal names the missing registration.
            Assert.StartsWith("EventRegistrationNotFoundException:", Api.Refused(HttpMethod.Put, $"itemtypes/{id}/eventregistrations/999999", new { eventName = "ItemUpdatedEvent", configuration = new { action = "DoNothing" } }));
        }

        [Fact]
        public void Delete_removes_a_registration()
        {
            var id = Api.CreateItemType();
            var registration = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });

            Api.Delete($"itemtypes/{id}/eventregistrations/{registration}");

            Assert.Empty(Api.Get($"itemtypes/{id}/eventregistrations"));
            // Deleting the same id a second time is refused instead of passing silently.
            Assert.StartsWith("EventRegistrationNotFoundException:", Api.Refused(HttpMethod.Delete, $"itemtypes/{id}/eventregistrations/{registration}"));
        }

        [Fact]
        public void History_is_paged_newest_first()
        {
            var id = Api.CreateItemType();
            var registration = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });
            // Each item creation fires ItemCreatedEvent once, so the registration gets three
            // history records.
            var items = Enumerable.Range(0, 3).Select(_ => (int)Api.Post("items", new { itemTypeId = id })["Id"]).ToArray();
            var path = $"itemtypes/{id}/eventregistrations/{registration}/history";

            var firstPage = Api.Get(path + "?skip=0&take=2");
            var lastPage = Api.Get(path + "?skip=2&take=2");

            // TotalCount counts all three records, not only the two on the page.
            Assert.Equal(3, (int)firstPage["TotalCount"]);
            // Newest first: skip 0, take 2 gives the items made third and second, and skip 2 gives
            // the first.
            Assert.Equal(new[] { items[2], items[1] }, firstPage["EventHistory"].Select(x => (int)x["EventData"]["ItemId"]));
            Assert.Equal(new[] { items[0] }, lastPage["EventHistory"].Select(x => (int)x["EventData"]["ItemId"]));
            // A registration is looked up under its own item type, so the same id under a fresh
            // type is not found.
            Assert.StartsWith("EventRegistrationNotFoundException:", Api.Refused(HttpMethod.Get, $"itemtypes/{Api.CreateItemType()}/eventregistrations/{registration}/history"));
        }

        [Fact]
        public void Repeat_runs_a_recorded_event_again()
        {
            var id = Api.CreateItemType();
            var registration = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" });
            var itemId = (int)Api.Post("items", new { itemTypeId = id })["Id"];
            var historyId = (int)Api.History(id, registration).Single()["Id"];

            // Repeat takes an empty JSON body and adds a new record with the same event data,
            // leaving the old one in place.
            Api.Post($"itemtypes/{id}/eventregistrations/{registration}/history/{historyId}/actions/Repeat", new { });

            var history = Api.History(id, registration);
            Assert.Equal(2, history.Count);
            Assert.All(history, x => Assert.Equal(itemId, (int)x["EventData"]["ItemId"]));
            // Both the original run and the repeated one succeed with DoNothing.
            Assert.All(history, x => Assert.Equal("Success", (string)x["Comment"]));
            Assert.StartsWith("EventHistoryNotFoundException:", Api.Refused(HttpMethod.Post, $"itemtypes/{id}/eventregistrations/{registration}/history/999999/actions/Repeat", new { }));
        }

        [Fact]
        public void Each_item_event_runs_the_types_enabled_registrations_for_it_and_records_each_run()
        {
            var id = Api.CreateItemType();
            var events = new[] { "ItemCreatedEvent", "ItemUpdatedEvent", "ItemDeletedEvent" };
            // One DoNothing and one HttpPost registration per event, plus a disabled one for
            // creation.
            var doNothing = events.Select(x => Api.CreateRegistration(id, x, new { action = "DoNothing" })).ToArray();
            var post = events.Select(x => Api.CreateRegistration(id, x, new { action = "HttpPost", url = ClosedHttpsPort })).ToArray();
            var disabled = Api.CreateRegistration(id, "ItemCreatedEvent", new { action = "DoNothing" }, enabled: false);

            var itemId = (int)Api.Post("items", new { itemTypeId = id })["Id"];

            // After the create, only the ItemCreatedEvent registration has run; the update
            // registration has no record yet.
            Assert.Single(Api.History(id, doNothing[0]));
            Assert.Empty(Api.History(id, doNothing[1]));
            // Even a PUT with an empty body fires ItemUpdatedEvent, as the single record checked
            // below shows.
            Api.Put($"items/{itemId}", new { });
            Api.Delete($"items/{itemId}");

            Assert.All(doNothing, x => Assert.Equal("Success", (string)Api.History(id, x).Single()["Comment"]));
            // A failing post is recorded with a comment starting "Exception: ", and the DoNothing
            // registrations of the same events still succeed.
            Assert.All(post, x => Assert.StartsWith("Exception: ", (string)Api.History(id, x).Single()["Comment"]));
            // The disabled registration never ran, although ItemCreatedEvent fired.
            Assert.Empty(Api.History(id, disabled));
        }
    }
}
