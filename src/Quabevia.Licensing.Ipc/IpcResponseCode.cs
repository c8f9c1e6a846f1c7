/*
 * Numeric status codes for IPC replies: the values below 1000 match HTTP status numbers, and the
 * larger ones cover licensing, serialization and communication failures.
 */
namespace Quabevia.Licensing.Ipc
{
    public enum IpcResponseCode
    {
        /// <summary>
        /// Zero is the default enum value, so an unset code reads as Unknown.
        /// </summary>
        Unknown = 0,
        OK = 200,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        UnsupportedMediaType = 415,
        InternalError = 500,
        NotImplemented = 501,
        BadGateway = 502,
        GenericLicensingError = 1500,
        SerializationFailed = 2000,
        CommunicationFailed = 2001
    };
}
