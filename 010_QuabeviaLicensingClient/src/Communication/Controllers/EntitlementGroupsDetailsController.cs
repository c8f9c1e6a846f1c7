using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class EntitlementGroupsDetailsController : Controller<EntitlementGroupsDetailsRequest>
    {
        public EntitlementGroupsDetailsController() => throw new NotImplementedException();

        public override Response HandleRequest(EntitlementGroupsDetailsRequest request) => throw new NotImplementedException();
    }
}
