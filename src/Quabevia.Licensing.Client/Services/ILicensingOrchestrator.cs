/*
 * Central licensing contract for the client: it is set up through TryInitialize and driven by
 * client connection, handshake and disconnection callbacks. It also offers operations to refresh
 * the resolver, return or borrow licenses, ensure a license for a product type and update the
 * product name.
 */
using System;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Services
{
    public interface ILicensingOrchestrator : IDisposable
    {
        bool TryInitialize(out string errorMessage);
        bool IsFloatingLicensingEnabled { get; }
        /// <summary>
        /// The sender-plus-argument signature matches an event handler, so it can be attached
        /// directly to a connection event.
        /// </summary>
        void OnClientConnected(object sender, IPipeHandler pipeHandler);
        Result OnClientHandshakeSuccess(IPipeContext pipeContext, ProductType productType);
        void OnClientDisconnected(object sender, IPipeHandler pipeHandler);
        bool TryUpdateResolver(out string errorMessage);
        bool TryReturnLicense(string sessionId);
        bool TryReturnBorrowLicense(string leaseToken, out string errorMessage);
        Task<Result> EnsureLicense(ProductType productType);
        Task<ResultWithCode<LicenseLease>> BorrowLicenseLease(int days, ProductType productType);
        bool TryUpdateProductName(string productName);
    }
}
