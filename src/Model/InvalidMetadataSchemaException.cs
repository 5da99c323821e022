/*
 * An exception for a rejected schema, carrying the schema's JSON in Data under the key "Schema".
 */
using System;
using GovernMetadata.Model.Definitions;
using Newtonsoft.Json;

namespace GovernMetadata.Model.Exceptions
{
    public class InvalidMetadataSchemaException : Exception
    {
        public InvalidMetadataSchemaException(string message, ISchema schema) : base(message)
        {
            Data.Add("Schema", JsonConvert.SerializeObject(schema));
        }
    }
}
