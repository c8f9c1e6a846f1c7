/*
 * Fetches configuration for the given environment from a remote URI as a JSON object, and the
 * token can cancel the fetch.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Quabevia.Licensing.Client.Configuration
{
    public interface IConfigurationLoader
    {
        Task<JObject> LoadRemoteConfigurationAsync(Uri serviceConfigUri, string currentEnvironment,
            CancellationToken cancellationToken);
    }
}
