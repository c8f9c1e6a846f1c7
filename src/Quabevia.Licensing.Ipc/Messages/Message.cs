namespace Quabevia.Licensing.Ipc.Messages
{
    /// <summary>
    /// MessageType is get-only and set once in the constructor, so every subclass must pass its tag
    /// to base.
    /// </summary>
    public abstract class Message
    {
        public const string RequestMessageType = nameof(Message);

        /// <summary>
        /// Message Type
        /// </summary>
        public string MessageType { get; }

        /// <summary>
        /// Identifies this message for a given application
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Authorization token shared between applications
        /// </summary>
        public string AuthorizationCheck { get; set; }

        /// <summary>
        /// Application contextual value 
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Tells whether this session was already activated
        /// </summary>
        public double? LastActivationDate { get; set; }

        protected Message(string messageType)
        {
            MessageType = messageType;
        }
    }
}
