/*
 * Builds the return-entitlement-group path in process, from a DI container. The container holds a
 * FakeResolverProvider with five groups and one Issuers object registered as both
 * IFloatingLicensingService and IGenesisLicensingService. A V2 request with six ids and a V1
 * request with one id go through the controller mapper. The test checks that each id gets exactly
 * one outcome, in request order. It also checks that floating and borrow groups reach the matching
 * lease release, that assigned groups reach seat deactivation, and that unknown ids and the
 * refused licence file reach no issuer and get 404. Issuers records every call in Calls, so the
 * assertions can see which issuer received which id.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;
using Xunit;
using GenesisActivationRequest = Quabevia.Licensing.Genesis.Models.ActivationManagementRequest;
using GenesisActivationResponse = Quabevia.Licensing.Genesis.Models.ActivationManagementResponse;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

public class ReturnEntitlementGroupTests
{
    /// <summary>Accepts the lease token "accepted" and the seat "seat-ok"; refuses the rest.</summary>
    sealed class Issuers : IFloatingLicensingService, IGenesisLicensingService
    {
        /// <summary>
        /// Each entry is the call kind followed by the token or seat id, for example "floating
        /// accepted" or "seat seat-gone".
        /// </summary>
        public List<string> Calls { get; } = new();

        public Task<Result> ReleaseFloatingLease(string leaseToken)
        {
            Calls.Add("floating " + leaseToken);
            // Only the token "accepted" succeeds; any other token fails with a fixed message.
            return Task.FromResult(leaseToken == "accepted" ? Result.Ok() : Result.Fail("Failed to release floating lease"));
        }
        public Task<Result> ReleaseBorrowLease(string leaseToken)
        {
            Calls.Add("borrow " + leaseToken);
            // This failure text is expected to reappear word for word as the message of the borrow
            // group's V2 result.
            return Task.FromResult(leaseToken == "accepted" ? Result.Ok() : Result.Fail("Failed to return borrow lease: Lease token not found."));
        }
        public Task<ResultWithCode<GenesisActivationResponse>> UpdateActivations(GenesisActivationRequest request)
        {
            // Single() assumes each call deactivates exactly one seat; a request carrying several
            // ids would throw here.
            var id = request.Deactivate.Ids.Single();
            Calls.Add("seat " + id);
            // The call itself succeeds with 200; the per-seat code carries the outcome: 200 for
            // "seat-ok", 404 with "Seat not found" for any other id.
            return Task.FromResult(Result.Ok(new GenesisActivationResponse
            {
                Results = new List<Quabevia.Licensing.Genesis.Models.SeatManagementResult> { new() { SeatId = id, StatusCode = id == "seat-ok" ? 200 : 404, Message = id == "seat-ok" ? null : "Seat not found" } }
            }, 200));
        }
        public Task<ResultWithCode<string>> UpdateEntitlementLicenseFile(bool customizeHeader = false)
        {
            // Recorded like the others; it answers with an empty body and 200.
            Calls.Add("update entitlement licence");
            return Task.FromResult(Result.Ok(string.Empty, 200));
        }

        /// <summary>
        /// All remaining members throw, so the return path must not need any of them for the test
        /// to pass.
        /// </summary>
        public bool TryInitialize(out string errorMessage) => throw new NotSupportedException();
        public Task<Result<LicenseLease>> AcquireFloatingLease(ProductType productType) => throw new NotSupportedException();
        public Task<Result> IsBorrowSupported() => throw new NotSupportedException();
        public Task<ResultWithCode<LicenseLease>> AcquireBorrowLease(int days, ProductType productType) => throw new NotSupportedException();
        public Task<Result<LicenseLease>> RenewFloatingLease(string leaseToken) => throw new NotSupportedException();
        public Task<Result<Stream>> ActivateLicenseSession(string orgId, string sessionId) => throw new NotSupportedException();
        public Task<Result> DestroyLicenseSession(string sessionId) => throw new NotSupportedException();
        public Task<Result<Stream>> GetEntitlements() => throw new NotSupportedException();
        public Result SetupHttpClientAccessToken(string accessToken = null) => throw new NotSupportedException();
        public Guid GenerateSessionId() => throw new NotSupportedException();
        public Task<Result> TryUpdateProductName(string productName) => throw new NotSupportedException();
        public Task<ResultWithCode<Quabevia.Licensing.Genesis.Models.GetSeatsResponse>> GetSeats(Quabevia.Licensing.Genesis.Models.GetSeatsRequest request) => throw new NotSupportedException();
        public Result<Stream> GenerateAlf(string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback) => throw new NotSupportedException();
        public Task<ResultWithCode<string>> ActivateUlfLicense(string serial = null, string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback, bool customizeHeader = false) => throw new NotSupportedException();
        public Task<ResultWithCode<string>> UpdateUlfLicense(bool customizeHeader = false) => throw new NotSupportedException();
        public Task<ResultWithCode<string>> ReturnUlfLicense() => throw new NotSupportedException();
        public Task<ResultWithCode> ValidateSerialNumber(string serial, string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback) => throw new NotSupportedException();
    }

    [Fact]
    public void EachGroupGoesBackToItsIssuerWithOneOutcomePerIdInBothReplyShapes()
    {
        // A fresh temp folder holds the two licence files whose deletion or survival the test
        // checks.
        var home = Directory.CreateTempSubdirectory("return-groups-").FullName;
        var floatingFile = Path.Combine(home, "floating.xml");
        // The content only needs to exist as a file; nothing here parses it.
        File.WriteAllText(floatingFile, "<License/>");
        var refusedFile = Path.Combine(home, "refused.xml");
        File.WriteAllText(refusedFile, "<License/>");
        var issuers = new Issuers();
        // The floating group is tied to floatingFile and the token "accepted", and the borrow
        // group to "unknown". The refused group is keyed by its file path, which is why
        // refusedFile appears among the ids.
        var resolver = new FakeResolverProvider(
            Groups.Make("floating-ok", LicenseType.Floating, floatingFile, "accepted"),
            Groups.Make("borrow-refused", LicenseType.Borrow, leaseToken: "unknown"),
            Groups.Make("seat-ok", LicenseType.Assigned),
            Groups.Make("seat-gone", LicenseType.Assigned),
            new RefusedLicenseFileEntitlementGroup(refusedFile, EntitlementGroupError.LicenseParsingSignatureError));
        // AddMultiClientPipeServer supplies the controllers and the IControllerMapper used below;
        // the fakes are registered as singletons, so the test keeps its own references to them.
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IEntitlementResolverProvider>(resolver)
            .AddSingleton<IFloatingLicensingService>(issuers)
            .AddSingleton<IGenesisLicensingService>(issuers)
            .AddSingleton<IReturnEntitlementGroupService, ReturnEntitlementGroupService>()
            .AddMultiClientPipeServer()
            .BuildServiceProvider();
        var mapper = services.CreateScope().ServiceProvider.GetRequiredService<IControllerMapper>();
        // One id per branch: accepted floating lease, refused borrow, existing seat, missing seat,
        // an id no group has, and a file that failed its signature check.
        string[] ids = ["floating-ok", "borrow-refused", "seat-ok", "seat-gone", "unknown-group", refusedFile];

        var v2 = (ReturnEntitlementGroupResponseV2)mapper.GetController("ReturnEntitlementGroupRequestV2", new PipeContext())
            .HandleRequest(new ReturnEntitlementGroupRequestV2 { EntitlementGroupIds = ids.ToList() });
        var v1 = (ReturnEntitlementGroupResponse)mapper.GetController("ReturnEntitlementGroupRequest", new PipeContext())
            .HandleRequest(new ReturnEntitlementGroupRequest { EntitlementGroupIds = ["seat-ok"] });

        Assert.Equal(207, v2.ResponseCode);
        Assert.Equal("Could not return every entitlement group.", v2.ResponseStatus);
        Assert.Equal(ids, v2.Results.Select(r => r.Id));
        // Trace: floating-ok 200; borrow-refused 502 with the borrow failure text; seat-ok 200;
        // seat-gone 404 from the seat result; unknown-group 404 "Entitlement group not found.";
        // the refused file 404.
        Assert.Equal([200, 502, 200, 404, 404, 404], v2.Results.Select(r => r.StatusCode));
        Assert.Equal("Failed to return borrow lease: Lease token not found.", v2.Results[1].Message);
        Assert.Equal("Entitlement group not found.", v2.Results[4].Message);
        Assert.Contains("floating accepted", issuers.Calls);
        Assert.Contains("borrow unknown", issuers.Calls);
        Assert.Contains("seat seat-gone", issuers.Calls);
        // The refused file's group is answered without calling any issuer.
        Assert.DoesNotContain(issuers.Calls, call => call.EndsWith(refusedFile));
        // Releasing the floating lease removes that group's licence file; the refused group's file
        // stays on disk.
        Assert.False(File.Exists(floatingFile));
        Assert.True(File.Exists(refusedFile));
        // The resolver is expected to be refreshed after the returns; ">=" allows more than one
        // refresh.
        Assert.True(resolver.Updates >= 1);

        // The V1 request follows the V2 one; because Issuers keeps no state, "seat-ok" succeeds
        // again. V1 still reports 207, with "Success" as its status.
        Assert.Equal(207, v1.ResponseCode);
        Assert.Equal("Success", v1.ResponseStatus);
        Assert.Equal(("seat-ok", 200), (v1.ReturnEntitlementGroupResults.Single().EntitlementGroupId, v1.ReturnEntitlementGroupResults.Single().StatusCode));
        // Removes the temp folder; the files left in it include refusedFile.
        Directory.Delete(home, true);
    }
}
