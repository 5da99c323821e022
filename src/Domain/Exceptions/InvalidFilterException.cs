/*
 * Signals a rejected filter string, quoted in the message and stored under "Filter".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidFilterException : Exception
    {
        public InvalidFilterException(string filter) : base($"Invalid Filter '{filter}'")
        {
            Data.Add("Filter", filter);
        }
    }
}
