/*
 * Describes a lease outcome: state, token and expiry time, set once by the constructor and exposed
 * through getter-only properties, so an instance cannot change.
 */
using System;

namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public class LicenseLease
    {
        public LicenseLease(LicenseLeaseState state, string leaseToken, DateTime expirationTime)
        {
            this.State = state;
            this.LeaseToken = leaseToken;
            this.ExpirationTime = expirationTime;
        }

        public LicenseLeaseState State { get; }

        public string LeaseToken { get; }

        public DateTime ExpirationTime { get; }
    }
}
