/*
 * Lease lifecycle states; Unknown comes first, so default(LicenseLeaseState) is Unknown.
 */
namespace Quabevia.Licensing.Server.Shared.Contracts
{
    public enum LicenseLeaseState
    {
        Unknown,
        Created,
        Renewed,
        Revoked,
        Expired
    }
}
