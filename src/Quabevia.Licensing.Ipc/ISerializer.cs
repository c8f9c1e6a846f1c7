using System.Text;

namespace Quabevia.Licensing.Ipc
{
    public interface ISerializer
    {
        /// <summary>
        /// Serialize an object into an array of bytes.
        /// Must produce an output that is the same regardless of the platform it is executed on.
        /// </summary>
        byte[] Serialize<T>(T obj);
        /// <summary>
        /// Deserialize an array of bytes that was serialized with Serialize() to produce an object.
        /// Must be capable of deserializing data from any platform.
        /// </summary>
        object Deserialize(byte[] bytes, int index, int length);

        /// <summary>
        /// Readable and writable on any implementation.
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// The text encoding used for serialized bytes; it must match on both ends.
        /// </summary>
        Encoding Encoding { get; set; }
    }
}
