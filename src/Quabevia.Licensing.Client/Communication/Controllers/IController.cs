/*
 * Turns one incoming IPC request message into the response to send back.
 */
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    internal interface IController
    {
        Response HandleRequest(Message request);
    }
}
