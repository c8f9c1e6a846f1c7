using System;
using Quabevia.Licensing.Client.Services.Licensing;

namespace Quabevia.Licensing.Client.Services.Replication
{
    /// <summary>
    /// Replication talks to the same licensing server as the floating service, so it reads the
    /// same settings (licensingServiceBaseUrl, toolset and the client context keys).
    /// </summary>
    public class ReplicationServiceConfiguration
    {
        private readonly LicensingServiceConfiguration m_LicensingServiceConfiguration;

        public ReplicationServiceConfiguration(LicensingServiceConfiguration licensingServiceConfiguration)
        {
            m_LicensingServiceConfiguration = licensingServiceConfiguration;
        }

        public Uri LicensingServiceBaseUrl => m_LicensingServiceConfiguration.LicensingServiceBaseUrl;

        public string Toolset => m_LicensingServiceConfiguration.Toolset;

        public ClientContextConfiguration ClientContextConfiguration => m_LicensingServiceConfiguration.ClientContextConfiguration;

        public bool IsValid => m_LicensingServiceConfiguration.IsValid;
    }
}
