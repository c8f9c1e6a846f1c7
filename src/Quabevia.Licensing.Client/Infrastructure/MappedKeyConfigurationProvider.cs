/*
 * Exposes values of an existing configuration under other key names. The source collects
 * target-to-source key mappings and passes that same dictionary to the provider it builds, which
 * resolves each mapped key by reading the source configuration at lookup time.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace Quabevia.Licensing.Client.Infrastructure
{
    public class MappedKeyConfigurationSource : IConfigurationSource
    {
        private readonly IConfiguration m_SourceConfiguration;
        private readonly IDictionary<string, string> m_KeysMapping = new Dictionary<string, string>();
        public MappedKeyConfigurationSource(IConfiguration sourceConfiguration)
        {
            m_SourceConfiguration = sourceConfiguration;
        }

        public MappedKeyConfigurationSource AddMapping(string keyFrom, string keyTo)
        {
            // The dictionary is keyed by the target name, so mapping two source keys to the same
            // keyTo throws on the second Add.
            m_KeysMapping.Add(keyTo, keyFrom);
            return this;
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            return new MappedKeyConfigurationProvider(m_SourceConfiguration, m_KeysMapping);
        }
    }

    public class MappedKeyConfigurationProvider : ConfigurationProvider
    {
        private readonly IConfiguration m_SourceConfiguration;
        private readonly IDictionary<string, string> m_KeysMapping = new Dictionary<string, string>();
        public MappedKeyConfigurationProvider(IConfiguration sourceConfiguration, IDictionary<string, string> keysMapping)
        {
            m_SourceConfiguration = sourceConfiguration;
            m_KeysMapping = keysMapping;
        }

        public override bool TryGet(string key, out string value)
        {
            if (m_KeysMapping.TryGetValue(key, out string sourceKey))
            {
                value = m_SourceConfiguration.GetValue<string>(sourceKey);
                // Returning false for a missing source value lets other providers supply the key
                // instead of a null.
                return value != null;
            }

            // Unmapped keys fall back to the provider's own Data.
            return base.TryGet(key, out value);
        }
    }
}
