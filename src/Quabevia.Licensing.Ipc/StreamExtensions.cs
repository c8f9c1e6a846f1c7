using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Quabevia.Licensing.Ipc
{
    /// <summary>
    /// Message framing for byte-mode pipes: each message is a 4-byte little-endian length followed
    /// by that many bytes.
    /// </summary>
    public static class StreamExtensions
    {
        const int k_HeaderSize = sizeof(int);

        /// <summary>
        /// Yields each whole message until the other end closes the stream between messages. A
        /// stream that ends inside a message throws EndOfStreamException.
        /// </summary>
        public static async IAsyncEnumerable<byte[]> GetMessagesAsync(this Stream stream,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var header = new byte[k_HeaderSize];
            while (await stream.ReadAtLeastAsync(header, k_HeaderSize, false, cancellationToken) == k_HeaderSize)
            {
                var message = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                await stream.ReadExactlyAsync(message, cancellationToken);
                yield return message;
            }
        }

        /// <summary>
        /// Writes count bytes of buffer from offset as one message; a null count means up to the
        /// end of the buffer.
        /// </summary>
        public static void WriteMessage(this Stream stream, byte[] buffer, int offset = 0, int? count = null)
        {
            stream.Write(Frame(buffer, offset, count ?? buffer.Length - offset));
        }

        public static Task WriteMessageAsync(this Stream stream, byte[] buffer, int offset = 0, int? count = null)
        {
            return stream.WriteAsync(Frame(buffer, offset, count ?? buffer.Length - offset)).AsTask();
        }

        static byte[] Frame(byte[] buffer, int offset, int count)
        {
            var frame = new byte[k_HeaderSize + count];
            BinaryPrimitives.WriteInt32LittleEndian(frame, count);
            System.Array.Copy(buffer, offset, frame, k_HeaderSize, count);
            return frame;
        }
    }
}
