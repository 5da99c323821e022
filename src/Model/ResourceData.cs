/*
 * Wraps a resource's JSON token so that JSON.NET writes and reads it as raw JSON instead of as an
 * object's fields. The converter is placed on the interface, so it applies wherever an
 * IResourceData is serialized, as in GM_Item.AddResource, and the stored text round-trips.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GovernMetadata.Model.Resources
{
    [JsonConverter(typeof(ResourceData.ResourceDataConverter))]
    public interface IResourceData
    {
        bool IsValid();
    }

    /// <summary>A resource's JSON object; it serializes back to the same JSON.</summary>
    public class ResourceData : IResourceData
    {
        private readonly JToken _data;

        private ResourceData(JToken data)
        {
            _data = data;
        }

        public bool IsValid()
        {
            // Only a JSON object counts. An array, a scalar or missing data is not valid.
            return _data is JObject;
        }

        /// <summary>Takes a request's value or the stored JSON text.</summary>
        public static IResourceData GetResourceData(string name, object data)
        {
            // Stored text is parsed as JSON, so "{\"a\":1}" becomes an object. Text that is not
            // JSON leaves no data, which IsValid rejects.
            if (data is string text)
            {
                try
                {
                    data = JToken.Parse(text);
                }
                catch (JsonReaderException)
                {
                    data = null;
                }
            }
            // Other values go through JToken.FromObject, so a dictionary or an anonymous object
            // becomes a JSON object.
            return new ResourceData(data == null ? null : data as JToken ?? JToken.FromObject(data));
        }

        internal class ResourceDataConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(IResourceData).IsAssignableFrom(objectType);
            }

            /// <summary>
            /// Writes JSON null when there is no data, so the stored Data is the text "null".
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                (((ResourceData)value)._data ?? JValue.CreateNull()).WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Keeps whatever token is read, without checking that it is an object.
                return new ResourceData(JToken.Load(reader));
            }
        }
    }
}
