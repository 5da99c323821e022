/*
 * Signals bad resource input; the name is appended directly to the message and stored under
 * "ResourceName".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidResourceException : Exception
    {
        public InvalidResourceException(string resourceName) : base($"Invalid Resource or resource data{resourceName}")
        {
            Data.Add("ResourceName", resourceName);
        }
    }
}
