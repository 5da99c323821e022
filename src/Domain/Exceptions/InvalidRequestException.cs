/*
 * Signals a bad request; the reason goes into the message and into Data under "Reason".
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidRequestException : Exception
    {
        public InvalidRequestException(string reason) : base($"Invalid request: {reason}")
        {
            Data.Add("Reason", reason);
        }
    }
}
