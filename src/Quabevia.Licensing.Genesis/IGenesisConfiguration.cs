/*
 * Supplies the client credentials and service endpoints; the login provider reads
 * AuthenticationUrl, ClientId and ClientSecret from it.
 */
namespace Quabevia.Licensing.Genesis
{
    public interface IGenesisConfiguration
    {
        string AuthenticationUrl { get; }
        string ClientId { get; }
        string ClientSecret { get; }
        string CoreBaseUrl { get; }
        string LicenseBaseUrl { get; }
        string ActivationBaseUrl { get; }
        string IdentityBaseUrl { get; }
    }
}
