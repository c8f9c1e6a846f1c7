using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication
{
    /// <summary>
    /// Thrown by a controller to answer the request with an error response; ApiPipeHandler sends
    /// ErrorResponse back instead of a generic internal error.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int responseCode, string responseStatus) : base(responseStatus)
        {
            ErrorResponse = new Response("ApiErrorResponse")
            {
                ResponseCode = responseCode,
                ResponseStatus = responseStatus
            };
        }

        public Response ErrorResponse { get; }
    }
}
