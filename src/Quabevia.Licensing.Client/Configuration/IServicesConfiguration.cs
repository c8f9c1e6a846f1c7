/*
 * Read access to service settings: typed lookup by key, either in a Try form or with a fallback
 * default, plus enumeration of every entry as string pairs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Quabevia.Licensing.Client.Configuration
{
    public interface IServicesConfiguration : IDisposable
    {
        bool TryGetConfiguration<T>(string key, out T value);
        T GetConfigurationOrDefault<T>(string key, T defaultValue);
        IEnumerable<KeyValuePair<string, string>> GetConfigs();
    }
}
