/*
 * IPC request whose MessageType tag is its class name, which JsonSerializer matches to build this
 * type.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class AccessTokenRequest : Message
    {
        /// <summary>
        /// Hides the base constant.
        /// </summary>
        public new const string RequestMessageType = nameof(AccessTokenRequest);

        public AccessTokenRequest() : base(RequestMessageType)
        {
        }

        public string Value { get; set; }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public double Expiration { get; set; }
    }
}
