/*
 * Adds a MappedKeyConfigurationSource to a configuration builder and returns that builder so more
 * sources can be chained.
 */
using Microsoft.Extensions.Configuration;

namespace Quabevia.Licensing.Client.Infrastructure
{
    public static class ConfigurationProviderExtensions
    {
        public static IConfigurationBuilder AddConfigurationToMappedKey(this IConfigurationBuilder builder, MappedKeyConfigurationSource mappedKeyConfigurationSource)
        {
            builder.Add(mappedKeyConfigurationSource);
            return builder;
        }
    }
}
