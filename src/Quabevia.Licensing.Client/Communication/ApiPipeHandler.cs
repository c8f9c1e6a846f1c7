/*
 * Serves one request/response pipe connection: each incoming message buffer is deserialized,
 * routed to a controller chosen by its message type, and the controller's response is serialized
 * and written back on the same pipe. HandleRequest drives that path, InvokeControllerHandleRequest
 * turns every controller outcome into a Response, including a missing controller or an exception,
 * and SendResponse serializes, logs and writes it. Failures before a controller runs, such as
 * bytes that do not deserialize to a Message, become error responses from CreateErrorResponse,
 * which also logs them. One analytics span per request is opened in HandleRequest and closed by
 * SendResponse once the response is known.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Client.Communication.Controllers;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication
{
    // Handles the request/response communication pipe server connection with a Quabevia Editor client
    internal class ApiPipeHandler : PipeHandler
    {
        /// <summary>
        /// Used both to decode request bytes and to encode responses, including the fallback error
        /// response when encoding fails.
        /// </summary>
        private readonly ISerializer m_Serializer;
        private readonly IControllerMapper m_ControllerMapper;

        public ApiPipeHandler(ILogger logger, Stream pipeStream, ISerializer serializer,
            IControllerMapper controllerMapper)
            : base(logger, pipeStream)
        {
            m_Serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            m_ControllerMapper = controllerMapper;
        }

        public override void HandleRequest(byte[] messageBytes)
        {
            // The span covers the whole request; SendResponse records the final response on it and
            // disposes it in its finally block, so it is closed even when writing to the pipe
            // fails.
            using var ipcRequestSpan = LicensingClientAnalytics.IpcRequestSpan();
            object deserializedMessage;
            try
            {
                // Any exception from the serializer is treated as a malformed request and answered
                // with an error response instead of propagating to the caller.
                deserializedMessage = m_Serializer.Deserialize(messageBytes, 0, messageBytes.Length);
            }
            catch (Exception ex)
            {
                // The raw bytes are decoded as UTF-8 only for the error text; invalid UTF-8
                // sequences become replacement characters rather than throwing.
                var errMsg = "Unable to parse request message: " + Encoding.UTF8.GetString(messageBytes);
                var errorResponse = CreateErrorResponse(IpcResponseCode.UnsupportedMediaType, errMsg, ex);
                // No message type is known at this point, so logs name the request
                // "UnknownRequest".
                SendResponse("UnknownRequest", errorResponse, ipcRequestSpan);
                return;
            }

            // The serializer can return an object that is not a Message; that case falls to the
            // else branch and gets the same UnsupportedMediaType code as a parse failure.
            if (deserializedMessage is Message request)
            {
                if (m_Log.IsEnabled(LogLevel.Debug))
                {
                    m_Log.LogDebug("REQ-{RequestNumber} | ID-{Id} | Received {RequestType} from {UserAgent}",
                        RequestNumber,
                        request.Id,
                        request.MessageType,
                        PipeContext.UserAgent);
                }
                // Naming the span only here means spans for unparseable requests carry no request
                // name.
                ipcRequestSpan.SetRequestName(request.MessageType);

                var response = InvokeControllerHandleRequest(request);
                // Responses made by CreateErrorResponse carry no Id of their own, so this
                // assignment is what lets the client match any response to its request.
                response.Id = request.Id; // Ensure the response ID matches the request ID
                SendResponse(request, response, ipcRequestSpan);
            }
            else
            {
                var errorResponse = CreateErrorResponse(IpcResponseCode.UnsupportedMediaType,
                    $"Unable to parse request message");
                SendResponse("UnknownRequest", errorResponse, ipcRequestSpan);
            }
        }
        
        private void SendResponse(Message message, Response response, IpcRequestSpan ipcRequestSpan)
        {
            SendResponse(message.MessageType, response, ipcRequestSpan);
        }

        private void SendResponse(string requestType, Response response, IpcRequestSpan ipcRequestSpan)
        {
            byte[] responseBuffer;
            // The code is kept in a local because the response object may be replaced below, and
            // the log line must report the code actually sent.
            var code = response.ResponseCode;
            try
            {
                responseBuffer = m_Serializer.Serialize(response);
            }
            catch (Exception ex)
            {
                var msg = $"An unexpected error occurred while serializing the {requestType} response ([{code}] {response.ResponseStatus})";
                // The response that failed to serialize is replaced by a SerializationFailed error
                // whose status text still names the original code and status.
                response = CreateErrorResponse(IpcResponseCode.SerializationFailed, msg, ex);
                code = response.ResponseCode;
                responseBuffer = m_Serializer.Serialize(response);
            }

            // Logged before the write, so this line appears even when SendMessage then fails.
            m_Log.LogInformation("REQ-{RequestNumber} | Sending {response.MessageType} for request {RequestType}" +
                                 " from {PipeContext.UserAgent} (LocalIPC/{PipeContext.ProtocolVersion}) [{ResponseCode}]: " +
                                 " {ResponseStatus}",
                RequestNumber,
                response.MessageType,
                requestType,
                PipeContext.UserAgent,
                PipeContext.ProtocolVersion,
                code,
                response.ResponseStatus
            );

            try
            {
                SendMessage(responseBuffer);
            }
            catch (Exception ex)
            {
                // The error response built here is never sent; it only gives the span a
                // CommunicationFailed result in the finally block, while the IOException carries
                // the failure to the caller.
                var msg = $"An unexpected error occurred while sending the {requestType} response ([{code}] {response.ResponseStatus})" ;
                response = CreateErrorResponse(IpcResponseCode.CommunicationFailed, msg, ex);

                throw new IOException(msg, ex);
            }
            finally
            {
                ipcRequestSpan.SetResponse(response);
                ipcRequestSpan.Dispose();
            }
        }
        
        internal Response InvokeControllerHandleRequest<TMessage>(TMessage requestMessage) where TMessage : Message
        {
            // A null, empty or whitespace-only type is rejected with BadRequest before any
            // controller lookup.
            string requestType = requestMessage.MessageType;

            // Performs request handler mapping
            if (string.IsNullOrWhiteSpace(requestType))
                return CreateErrorResponse(IpcResponseCode.BadRequest, "Invalid request type: " + requestType);

            try
            {
                // The mapper receives the connection's PipeContext, so the choice of controller
                // can take per-connection state into account.
                var controller = m_ControllerMapper.GetController(requestType, PipeContext);
                // A null controller means the type has no handler; it is answered with
                // NotImplemented instead of an exception.
                if (controller is null)
                    return CreateErrorResponse(IpcResponseCode.NotImplemented, "No controller found for processing request of type: " + requestType);
                
                return controller.HandleRequest(requestMessage);
            }
            catch (ApiException ex)
            {
                // An ApiException carries a ready response, which is returned as-is and is not
                // logged here.
                return ex.ErrorResponse;
            }
            catch (Exception ex)
            {
                // Any other exception becomes InternalError; the exception goes only to the log,
                // and its message is not put in the response.
                return CreateErrorResponse(IpcResponseCode.InternalError,
                    "An unexpected error occurred while processing the request", ex);
            }
        }

        private Response CreateErrorResponse(IpcResponseCode responseCode, string responseStatus,
            Exception exception = null)
        {
            // Every error response is logged at Error level; the code is passed twice so the
            // template shows it first as its integer value (D) and then as its enum name (G).
            m_Log.LogError(exception,
                "REQ-{RequestNumber} | Unable to process IPC message from {PipeContext.UserAgent} (Protocol {PipeContext.ProtocolVersion}): [{ResponseCode:D} {ResponseCodeText:G}] {ResponseStatus}",
                RequestNumber,
                PipeContext.UserAgent,
                PipeContext.ProtocolVersion,
                responseCode,
                responseCode,
                responseStatus);

            // The enum is stored as an int, and the message type is always "ApiErrorResponse"
            // whatever the request was.
            return new Response("ApiErrorResponse")
            {
                ResponseCode = (int)responseCode,
                ResponseStatus = responseStatus
            };
        }
    }
}
