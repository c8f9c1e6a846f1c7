using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Ipc
{
    /// <summary>
    /// JSON on the wire. Deserialize builds the Message class whose type tag equals the
    /// MessageType field (case-sensitive); an unknown or blank tag still comes back as a Message
    /// carrying that tag, so the pipe handler answers it (no controller / bad request).
    /// Text that is not JSON throws.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        static readonly JsonSerializerSettings k_Settings = new JsonSerializerSettings
        {
            // SeatSelection only has a private constructor.
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        static readonly IReadOnlyDictionary<string, Type> k_MessageTypes = typeof(Message).Assembly.GetTypes()
            .Where(t => typeof(Message).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .ToDictionary(t => ((Message)Activator.CreateInstance(t)).MessageType);

        public string Version { get; set; }
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public byte[] Serialize<T>(T obj) => Encoding.GetBytes(JsonConvert.SerializeObject(obj, k_Settings));

        public object Deserialize(byte[] bytes, int index, int length)
        {
            var json = JsonConvert.DeserializeObject<JObject>(Encoding.GetString(bytes, index, length), k_Settings);
            if (json is null)
                return null;

            var messageType = (string)json.GetValue(nameof(Message.MessageType), StringComparison.OrdinalIgnoreCase);
            var message = messageType != null && k_MessageTypes.TryGetValue(messageType, out var type)
                ? (Message)Activator.CreateInstance(type)
                : new UntypedMessage(messageType);
            Newtonsoft.Json.JsonSerializer.Create(k_Settings).Populate(json.CreateReader(), message);
            return message;
        }

        class UntypedMessage : Message
        {
            public UntypedMessage(string messageType) : base(messageType)
            {
            }
        }
    }
}
