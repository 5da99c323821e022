/*
 * Signals an unrecognized configuration action; EventBaseConfiguration.Parse throws it and
 * GenericEventHandler catches it.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Exceptions
{
    public class InvalidEventActionException : Exception
    {
        public InvalidEventActionException(string action) : base("Invalid event action " + action)
        {
            Data.Add("Action", action);
        }
    }
}
