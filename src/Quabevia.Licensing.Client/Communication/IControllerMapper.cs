/*
 * Selects the controller for a message type name, given the pipe context of the connection it
 * arrived on.
 */
using Quabevia.Licensing.Client.Communication.Controllers;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication
{
	internal interface IControllerMapper
    {
        IController GetController(string messageType, IPipeContext pipeContext);
    }
}
