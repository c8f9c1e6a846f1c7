using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class FeatureStatusController : Controller<FeatureStatusRequest>
    {
        public FeatureStatusController() => throw new NotImplementedException();

        public override Response HandleRequest(FeatureStatusRequest request) => throw new NotImplementedException();
    }
}
