using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class EntitlementsController : Controller<EntitlementsRequest>
    {
        public EntitlementsController(IPipeContext pipeContext) => throw new NotImplementedException();

        public override Response HandleRequest(EntitlementsRequest request) => throw new NotImplementedException();
    }
}
