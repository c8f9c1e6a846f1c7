/*
 * Client side of floating licensing, set up with TryInitialize. Leases are acquired per product
 * type and then renewed or released by their lease token. Borrow leases follow the same token
 * pattern with a day count, and license sessions are activated and destroyed by session id.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.Analytics;
using Quabevia.Licensing.Ipc.Notifications;
using Quabevia.Licensing.Client.Services.Notification;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Server.Shared;
using Quabevia.Licensing.Server.Shared.Contracts;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;

namespace Quabevia.Licensing.Client.Services.Licensing
{
    public interface IFloatingLicensingService
    {
        bool TryInitialize(out string errorMessage);
        Task<Result<LicenseLease>> AcquireFloatingLease(ProductType productType);
        Task<Result> IsBorrowSupported();
        /// <summary>
        /// Borrowing returns a ResultWithCode, carrying a code alongside the lease, and
        /// IsBorrowSupported can be checked beforehand.
        /// </summary>
        Task<ResultWithCode<LicenseLease>> AcquireBorrowLease(int days, ProductType productType);

        Task<Result> ReleaseFloatingLease(string leaseToken);

        Task<Result> ReleaseBorrowLease(string leaseToken);

        Task<Result<LicenseLease>> RenewFloatingLease(string leaseToken);
        /// <summary>
        /// Session activation and entitlement retrieval hand back a raw Stream for the caller to
        /// read.
        /// </summary>
        Task<Result<Stream>> ActivateLicenseSession(string orgId,string sessionId);
        Task<Result> DestroyLicenseSession(string sessionId);
        Task<Result<Stream>> GetEntitlements();

        Result SetupHttpClientAccessToken(string accessToken = null);
        Guid GenerateSessionId();
        Task<Result> TryUpdateProductName(string productName);
    }
}
