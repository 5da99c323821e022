/*
 * Test helpers that drive the module's HTTP API in process: one lazily built HttpClient wraps an
 * HttpServer over the example host's configuration, so no request leaves the process. Send builds
 * each request, sends any body as JSON, asserts the status code and parses the reply; Get, Post,
 * Put and Delete expect 200, while Refused expects 500 and shortens the error to the exception's
 * type name and message. CommandOf swaps the container's ILogger for one that keeps the logged
 * data. Parallel runs are turned off because that swap and its static field are global.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GovernMetadata.Tests
{
    /// <summary>
    /// Calls the module in process through the example host's wiring (its HttpConfiguration).
    /// </summary>
    public static class Api
    {
        private static readonly Lazy<HttpClient> Client = new Lazy<HttpClient>(() =>
            new HttpClient(new HttpServer(ExampleHost.ExampleHost.Configure()))
            {
                // The trailing slash keeps "v1" in the base when relative paths such as
                // "itemtypes" are combined with it; a path starting with "/" would drop the whole
                // base path.
                BaseAddress = new Uri("http://localhost/api/meldevia/governmetadata/v1/")
            });

        public static JToken Get(string path) => Send(HttpMethod.Get, path, null, HttpStatusCode.OK);
        public static JToken Post(string path, object body) => Send(HttpMethod.Post, path, body, HttpStatusCode.OK);
        public static JToken Put(string path, object body) => Send(HttpMethod.Put, path, body, HttpStatusCode.OK);
        public static JToken Delete(string path) => Send(HttpMethod.Delete, path, null, HttpStatusCode.OK);

        /// <summary>Sends a request that the module must refuse; returns "ExceptionName: message".</summary>
        public static string Refused(HttpMethod method, string path, object body = null)
        {
            // Web API turns the module's exceptions into a 500 JSON body with ExceptionType and
            // ExceptionMessage.
            var error = Send(method, path, body, HttpStatusCode.InternalServerError);
            var type = (string)error["ExceptionType"];
            // "A.B.ItemTypeNotFoundException" becomes "ItemTypeNotFoundException: ..."; a name
            // with no dot gives LastIndexOf -1, so the whole name is kept.
            return type.Substring(type.LastIndexOf('.') + 1) + ": " + error["ExceptionMessage"];
        }

        /// <summary>
        /// A GUID in "N" format is 32 hex digits, so this appends 10 of them and names differ
        /// across tests that share one store.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static int CreateItemType() => (int)Post("itemtypes", new { name = Unique("Type") })["Id"];

        /// <summary>Creates a definition with the schema and returns its id and internal name.</summary>
        public static (int Id, string Name) CreateDefinition(object schema)
        {
            // The internal name is returned because bindings are listed by it and item metadata is
            // addressed by it.
            var result = Post("metadatadefinitions", new { label = Unique("Field "), schema });
            return ((int)result["Id"], (string)result["InternalName"]);
        }

        public static int CreateRegistration(int itemTypeId, string eventName, object configuration, bool enabled = true)
        {
            var body = new { name = "registration", enabled, eventName, configuration };
            return (int)Post($"itemtypes/{itemTypeId}/eventregistrations", body)["Id"];
        }

        /// <summary>
        /// One page of 100 holds every run a test makes; TotalCount is not read.
        /// </summary>
        public static JArray History(int itemTypeId, int registrationId) =>
            (JArray)Get($"itemtypes/{itemTypeId}/eventregistrations/{registrationId}/history?take=100")["EventHistory"];

        /// <summary>Sends a request, whatever its answer, and returns the command that the controller handed to its feature.</summary>
        public static T CommandOf<T>(HttpMethod method, string path, object body = null)
        {
            var client = Client.Value; // the host's start registers its own logger: start it first
            // Until finally runs, every ILogger the container resolves is a CommandLogger, and the
            // last Info or Error call of the request sets Command.
            Ioc.RegisterType<ILogger, CommandLogger>();
            try
            {
                // The status is not checked and the reply is disposed unread, so refused requests
                // can be inspected too.
                client.SendAsync(Request(method, path, body)).Result.Dispose();
                // The cast throws InvalidCastException if the last logged data is not a T.
                return (T)CommandLogger.Command;
            }
            finally
            {
                // Runs even when the request or the cast throws, so later tests get ConsoleLogger
                // again.
                Ioc.RegisterType<ILogger, ConsoleLogger>();
            }
        }

        private class CommandLogger : ILogger
        {
            /// <summary>
            /// Static, so every instance the container creates writes to the same place.
            /// </summary>
            public static object Command;

            public void Info(string message, object data) => Command = data;
            public void Error(string message, Exception exception, object data) => Command = data;
        }

        private static HttpRequestMessage Request(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, path);
            // A null body sends no content; any other object goes through Json.NET, so
            // anonymous-type property names arrive exactly as written.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return request;
        }

        private static JToken Send(HttpMethod method, string path, object body, HttpStatusCode expected)
        {
            using (var response = Client.Value.SendAsync(Request(method, path, body)).Result)
            {
                var text = response.Content.ReadAsStringAsync().Result;
                // On failure the message shows method, path, numeric status and raw body, for
                // example "GET itemtypes/5: 500 {...}".
                Assert.True(response.StatusCode == expected, $"{method} {path}: {(int)response.StatusCode} {text}");
                return JToken.Parse(text);
            }
        }
    }
}
