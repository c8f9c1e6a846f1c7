/*
 * One result entry: an id, a numeric status code and a message.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class SubStatus
    {
        public string Id { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }
}
