using System;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class LicensingOrchestrator : ILicensingOrchestrator
    {
        public LicensingOrchestrator() => throw new NotImplementedException();

        public bool TryInitialize(out string errorMessage) => throw new NotImplementedException();
        public bool IsFloatingLicensingEnabled => throw new NotImplementedException();
        public void OnClientConnected(object sender, IPipeHandler pipeHandler) => throw new NotImplementedException();
        public Result OnClientHandshakeSuccess(IPipeContext pipeContext, ProductType productType) => throw new NotImplementedException();
        public void OnClientDisconnected(object sender, IPipeHandler pipeHandler) => throw new NotImplementedException();
        public bool TryUpdateResolver(out string errorMessage) => throw new NotImplementedException();
        public bool TryReturnLicense(string sessionId) => throw new NotImplementedException();
        public bool TryReturnBorrowLicense(string leaseToken, out string errorMessage) => throw new NotImplementedException();
        public Task<Result> EnsureLicense(ProductType productType) => throw new NotImplementedException();
        public Task<ResultWithCode<LicenseLease>> BorrowLicenseLease(int days, ProductType productType) => throw new NotImplementedException();
        public bool TryUpdateProductName(string productName) => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
    }
}
