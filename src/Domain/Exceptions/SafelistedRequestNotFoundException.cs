/*
 * Signals a missing safelist entry; the message leaves out the id, which is stored under
 * "WhitelistedRequest".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class SafelistedRequestNotFoundException : Exception
    {
        public SafelistedRequestNotFoundException(int id) : base("Whitelisted request not found")
        {
            Data.Add("WhitelistedRequest", id);
        }
    }
}
