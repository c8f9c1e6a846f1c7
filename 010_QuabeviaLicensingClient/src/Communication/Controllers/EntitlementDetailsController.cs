using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class EntitlementDetailsController : Controller<EntitlementDetailsRequest>
    {
        public EntitlementDetailsController(IPipeContext pipeContext) => throw new NotImplementedException();

        public override Response HandleRequest(EntitlementDetailsRequest request) => throw new NotImplementedException();
    }
}
