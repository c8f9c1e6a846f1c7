/*
 * Supplies the client's base URLs and credentials from IConfiguration. Each property reads its key
 * again on every access, so a reloaded configuration takes effect without rebuilding the object.
 * Base URLs fall back to built-in defaults when their key is absent, while the client ID and
 * secret have no default and come back null.
 */
using Microsoft.Extensions.Configuration;

namespace Quabevia.Licensing.Genesis
{
    public class DynamicGenesisConfiguration : IGenesisConfiguration
    {
        private const string k_AuthenticationUrlKey = "GenesisAuthentification:Url";
        private const string k_ClientIdKey = "GenesisAuthentification:ClientId";

        /// <summary>
        /// The base URL keys are top-level names, unlike the credential keys, which sit under the
        /// GenesisAuthentification section.
        /// </summary>
        private const string k_CoreBaseUrlKey = "core";
        private const string k_DefaultCoreBaseUrl = "https://core.licensing-service.example";

        private const string k_LicenseBaseUrlKey = "license";
        private const string k_DefaultLicenseBaseUrl = "https://license.licensing-service.example";

        private const string k_ActivationBaseUrlKey = "activation";
        private const string k_DefaultActivationBaseUrl = "https://activation.licensing-service.example";

        private const string k_IdentityBaseUrlKey = "identity";
        private const string k_DefaultIdentityBaseUrl = "https://api.licensing-service.example";
        
        private readonly IConfiguration m_Config;

        private const string k_ClientSecretKey = "GenesisAuthentification:ClientSecret";

        public DynamicGenesisConfiguration(IConfiguration config)
        {
            m_Config = config;
        }

        /// <summary>
        /// The default is derived from whatever CoreBaseUrl resolves to: if the core key holds a
        /// base B, the login URL is B/api/login.
        /// </summary>
        public string AuthenticationUrl => m_Config.GetValue(k_AuthenticationUrlKey, CoreBaseUrl + "/api/login");

        public string ClientId  => m_Config.GetValue<string>(k_ClientIdKey);
        public string ClientSecret => m_Config.GetValue<string>(k_ClientSecretKey);

        public string CoreBaseUrl => m_Config.GetValue(k_CoreBaseUrlKey, k_DefaultCoreBaseUrl);
        public string LicenseBaseUrl => m_Config.GetValue(k_LicenseBaseUrlKey, k_DefaultLicenseBaseUrl);
        public string ActivationBaseUrl => m_Config.GetValue(k_ActivationBaseUrlKey, k_DefaultActivationBaseUrl);

        public string IdentityBaseUrl => m_Config.GetValue(k_IdentityBaseUrlKey, k_DefaultIdentityBaseUrl);

    }
}
