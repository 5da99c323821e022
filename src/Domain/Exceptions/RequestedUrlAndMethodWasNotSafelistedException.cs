/*
 * Signals a method and URL pair missing from the safelist; the message is fixed, so both values
 * live only in Data.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class RequestedUrlAndMethodWasNotSafelistedException : Exception
    {
        public RequestedUrlAndMethodWasNotSafelistedException(string method, string url) : base("Requested url and method was not whitelisted by a global admin")
        {
            Data.Add("Method", method);
            Data.Add("Url", url);
        }
    }
}
