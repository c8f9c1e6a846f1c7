using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class HandshakeController : Controller<HandshakeRequest>
    {
        public HandshakeController(IPipeContext pipeContext) => throw new NotImplementedException();

        public override Response HandleRequest(HandshakeRequest request) => throw new NotImplementedException();
    }
}
