/*
 * Tests the proxy's safelist of URL and method pairs and the elevated call that is checked against
 * it. Entries are created through the API and found again by id in the full list. The elevated
 * call is checked only for its refusals and for the command it builds, so no outside request is
 * made. One test swaps the rights manager in the container and puts the settings-based one back in
 * a finally block, so later tests keep the usual rights.
 */
using System.Linq;
using System.Net.Http;
using GovernMetadata.BLL.V1.Domain.Features.Proxy;
using GovernMetadata.Model;
using Meldevia365.BLL.IoC;
using Meldevia365.BLL.Managers;
using Meldevia365.BLL.Objects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GovernMetadata.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// Answers no to every role check, so the elevated call is expected to be refused for lack
        /// of rights.
        /// </summary>
        private class NoRolesRightsManager : IRightsManager
        {
            public bool IsCurrentUserInAnyMeldeviaRole(params MeldeviaRole[] roles) => false;
        }

        /// <summary>
        /// Returns the new entry's Id, read from the JSON the create call returns.
        /// </summary>
        private static int Safelist(string url, string method) =>
            (int)Api.Post("proxy/safelistedrequests", new { url, method })["Id"];

        /// <summary>
        /// Yields null when the id is not in the list, which the delete test relies on.
        /// </summary>
        private static JToken Listed(int id) => Api.Get("proxy/safelistedrequests").SingleOrDefault(x => (int)x["Id"] == id);

        [Fact]
        public void Safelisted_requests_are_listed()
        {
            var id = Safelist("https://graph.microsoft.com/v1.0/groups/*", "get");

            Assert.Equal("https://graph.microsoft.com/v1.0/groups/*", (string)Listed(id)["Url"]);
        }

        [Fact]
        public void Create_stores_lower_case_and_refuses_an_empty_url_or_an_unsupported_method()
        {
            var id = Safelist("https://graph.microsoft.com/v1.0/Sites/*", "PATCH");

            // Both the url path and the method come back lower-cased: Sites becomes sites and
            // PATCH becomes patch.
            Assert.Equal(new[] { "https://graph.microsoft.com/v1.0/sites/*", "patch" }, new[] { (string)Listed(id)["Url"], (string)Listed(id)["Method"] });
            Assert.StartsWith("InvalidRequestException:", Api.Refused(HttpMethod.Post, "proxy/safelistedrequests", new { url = " ", method = "get" }));
            // head is refused, while get, post, patch and delete are all accepted elsewhere in
            // these tests.
            Assert.StartsWith("InvalidRequestException:", Api.Refused(HttpMethod.Post, "proxy/safelistedrequests", new { url = "https://graph.microsoft.com/v1.0/me", method = "head" }));
        }

        [Fact]
        public void Update_replaces_the_url_and_method()
        {
            var id = Safelist("https://graph.microsoft.com/v1.0/me", "get");

            Api.Put($"proxy/safelistedrequests/{id}", new { url = "https://graph.microsoft.com/v1.0/me/*", method = "post" });

            Assert.Equal("post", (string)Listed(id)["Method"]);
            Assert.StartsWith("SafelistedRequestNotFoundException:", Api.Refused(HttpMethod.Put, "proxy/safelistedrequests/999999", new { url = "https://x", method = "get" }));
            // An update that leaves out the method is refused as invalid.
            Assert.StartsWith("InvalidRequestException:", Api.Refused(HttpMethod.Put, $"proxy/safelistedrequests/{id}", new { url = "https://x" }));
        }

        [Fact]
        public void Delete_removes_a_safelisted_request()
        {
            var id = Safelist("https://graph.microsoft.com/v1.0/me", "delete");

            Api.Delete($"proxy/safelistedrequests/{id}");

            Assert.Null(Listed(id));
            Assert.StartsWith("SafelistedRequestNotFoundException:", Api.Refused(HttpMethod.Delete, $"proxy/safelistedrequests/{id}"));
        }

        [Fact]
        public void InvokeElevated_refuses_before_calling_graph()
        {
            Safelist("https://graph.microsoft.com/v1.0/users/*", "get");
            string Invoke(string query) => Api.Refused(HttpMethod.Post, "proxy/invokeElevated?" + query, new { });

            // Each query fails a different check: an empty url, an empty method, a method or a
            // path that is not on the safelist, and a refused service account.
            Assert.StartsWith("InvalidRequestException: Invalid request: Url", Invoke("method=get&url="));
            Assert.StartsWith("InvalidRequestException: Invalid request: Method", Invoke("method=&url=/v1.0/users/1"));
            Assert.StartsWith("RequestedUrlAndMethodWasNotSafelistedException:", Invoke("method=post&url=/v1.0/users/1"));
            Assert.StartsWith("RequestedUrlAndMethodWasNotSafelistedException:", Invoke("method=get&url=/v1.0/me"));
            // The upper-case path gets past the safelist, because the error concerns the service
            // account; the same account still lets CommandOf build a command below, so this check
            // is not raised while the command is built.
            Assert.StartsWith("ArgumentException: Service account", Invoke("method=get&url=/V1.0/Users/1&serviceaccount=ReportsUser"));
            // The relative url gains the Graph host, and the part after users keeps its casing in
            // the command's Url.
            Assert.Equal("https://graph.microsoft.com/v1.0/users/John.Doe@Contoso.com", Api.CommandOf<InvokeAsGraphUser.Command>(HttpMethod.Post,
                "proxy/invokeElevated?method=get&url=/v1.0/users/John.Doe@Contoso.com&serviceaccount=ReportsUser", new { }).Url);

            Ioc.RegisterType<IRightsManager, NoRolesRightsManager>();
            try
            {
                Assert.StartsWith("UnauthorizedAccessException:", Invoke("method=get&url=/v1.0/users/1"));
            }
            finally
            {
                // Registering the settings-based manager again keeps later tests from running with
                // the no-roles one.
                Ioc.RegisterType<IRightsManager, SettingsRightsManager>();
            }
        }

        [Fact]
        public void A_safelisted_request_matches_its_method_and_url_with_a_wildcard_for_any_text()
        {
            var request = new GM_WhitelistedRequest { Method = "get", Url = "https://graph.microsoft.com/v1.0/users/*/memberof?$top=5" };

            // The star matched a/b, so the wildcard spans slashes, while the rest of the pattern
            // must match as written.
            Assert.True(request.IsMatch("get", "https://graph.microsoft.com/v1.0/users/a/b/memberof?$top=5"));
            Assert.False(request.IsMatch("post", "https://graph.microsoft.com/v1.0/users/a/memberof?$top=5"));
            // $top=50 fails, so the match must reach the end of the url; the next line fails on x,
            // so the ? in the pattern is a plain character.
            Assert.False(request.IsMatch("get", "https://graph.microsoft.com/v1.0/users/a/memberof?$top=50"));
            Assert.False(request.IsMatch("get", "https://graph.microsoft.com/v1.0/users/a/memberofx$top=5"));
        }
    }
}
