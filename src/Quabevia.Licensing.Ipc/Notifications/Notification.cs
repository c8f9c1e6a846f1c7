using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Ipc.Notifications
{
    /// <summary>
    /// Base of what the notifications pipe sends; each notification passes its type tag, so
    /// JsonSerializer reads it back as its own class.
    /// </summary>
    public abstract class Notification : Message
    {
        protected Notification(string messageType) : base(messageType)
        {
        }
    }
}
