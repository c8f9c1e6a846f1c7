/*
 * Builds an error analytics event from an error type, a message and optional extra data, which is
 * flattened into one JSON string field.
 */
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using Quabevia.Licensing.Analytics;

namespace Quabevia.Licensing.Client.Analytics.AnalyticEvents
{
    public class ClientErrorEvent : ClientEventBase
    {
        public const string EventTypeName = "licensing.client.error.v1";

        /// <summary>
        /// Keys are camel-cased, and relaxed escaping leaves characters such as &lt; and non-ASCII
        /// text unescaped; a key RetryCount with value 3 is stored as {"retryCount":3}.
        /// </summary>
        static readonly JsonSerializerOptions k_SerializerOptions = new JsonSerializerOptions()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase
        };

        public ClientErrorEvent(string errorType, string errorMessage, IDictionary<string, object> additionalData = null) : base(EventTypeName)
        {
            AddData("errorType", errorType);
            AddData("errorMessage", errorMessage);
            // Without extra data the field is an empty string rather than being left out.
            AddData("additionalData", additionalData == null ? string.Empty : JsonSerializer.Serialize(additionalData, k_SerializerOptions));
        }
    }
}
