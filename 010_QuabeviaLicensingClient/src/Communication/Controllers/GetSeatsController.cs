using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    class GetSeatsController : Controller<GetSeatsRequest>
    {
        public GetSeatsController() => throw new NotImplementedException();

        public override Response HandleRequest(GetSeatsRequest request) => throw new NotImplementedException();
    }
}
