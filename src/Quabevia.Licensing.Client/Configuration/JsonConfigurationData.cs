using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quabevia.Licensing.Client.Configuration
{
    /// <summary>
    /// A JSON settings document whose top-level keys can be set; keys not set keep their values.
    /// </summary>
    public class JsonConfigurationData
    {
        private readonly JObject m_Root;

        /// <summary>
        /// An empty or blank text is read as an empty object; other text must hold a JSON object.
        /// </summary>
        public JsonConfigurationData(string json)
        {
            m_Root = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        public void SetValue(string key, object value)
        {
            m_Root[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public string JsonString => m_Root.ToString(Formatting.Indented);
    }
}
