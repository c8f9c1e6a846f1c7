/*
 * Plain settable holder for a fixed configuration given to AddGenesisClient; unset properties stay
 * null, with no defaults.
 */
namespace Quabevia.Licensing.Genesis
{
    public class GenesisConfiguration : IGenesisConfiguration
    {
        public string AuthenticationUrl { get; set; }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public string CoreBaseUrl { get; set; }
        public string LicenseBaseUrl { get; set; }
        public string ActivationBaseUrl { get; set; }
        public string IdentityBaseUrl { get; set; }
    }
}
