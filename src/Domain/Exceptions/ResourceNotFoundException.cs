/*
 * Signals a missing resource; the name is quoted in the message and kept under "ResourceName".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string resourceName) : base($"Resource not found '{resourceName}'")
        {
            Data.Add("ResourceName", resourceName);
        }
    }
}
