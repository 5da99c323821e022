// Stand-in for the host platform (Meldevia365): its utilities and request context.
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace Meldevia365.BLL.Utilities
{
    public static class HttpClientUtility
    {
        private static readonly HttpClient SharedHttpClient = new HttpClient();

        public static HttpClient GetSharedHttpClient()
        {
            return SharedHttpClient;
        }
    }

    public static class StringExtensions
    {
        /// <summary>Keeps only the characters a URL part may hold unescaped.</summary>
        public static string MakeValidSharePointUrlPart(this string value)
        {
            return Regex.Replace(value, "[^A-Za-z0-9._~-]", "");
        }
    }
}

namespace Meldevia365.BLL.Context
{
    public interface IContextData
    {
        void SetHttpContext(HttpContext context);
    }

    public class ContextData : IContextData
    {
        public HttpContext HttpContext { get; private set; }

        public void SetHttpContext(HttpContext context)
        {
            HttpContext = context;
        }
    }
}
