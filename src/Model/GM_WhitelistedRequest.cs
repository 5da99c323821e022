using System.Text.RegularExpressions;

namespace GovernMetadata.Model
{
    public class GM_WhitelistedRequest
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }

        /// <summary>
        /// True for the safelisted method and url; a '*' in the safelisted url stands for any text.
        /// </summary>
        public bool IsMatch(string method, string url)
        {
            return method == Method && Regex.IsMatch(url, "^" + Regex.Escape(Url).Replace("\\*", ".*") + "$");
        }
    }
}
