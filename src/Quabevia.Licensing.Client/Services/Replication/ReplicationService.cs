using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Services.Licensing;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.Client.Services.Replication
{
    /// <summary>
    /// Downloads the licence files the licensing server holds for this client (its floating and
    /// borrowed leases) into the licence folder, where the resolver reads and checks them.
    ///
    /// Request: POST {licensingServiceBaseUrl}/v2/license/sync[?toolset=T][&amp;productType=P]
    /// (as the floating lease request: the toolset first, no productType for None), with the
    /// client context as the JSON body.
    /// Response: 2xx with an application/json object that maps each lease token to the licence
    /// XML document of that lease, e.g. {"abc": "&lt;?xml ...?&gt;&lt;...&gt;"}. Each document is
    /// written as licenses/{leaseToken}.xml (LicensingClientPaths.BuildFloatingLicenseFilePath).
    /// Writing a file checks nothing: the resolver still checks each licence when it loads it.
    /// Any other status, body or error gives false.
    /// </summary>
    public class ReplicationService : IReplicationService
    {
        private readonly ILogger<ReplicationService> m_Logger;
        private readonly ReplicationServiceConfiguration m_Configuration;
        private readonly HttpClient m_HttpClient;
        private readonly IContextProvider m_ContextProvider;

        public ReplicationService(ILogger<ReplicationService> logger,
            ReplicationServiceConfiguration configuration,
            HttpClient httpClient,
            IContextProvider contextProvider)
        {
            m_Logger = logger;
            m_Configuration = configuration;
            m_HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            m_ContextProvider = contextProvider;
        }

        public bool TryInitialize(out string errorMessage)
        {
            errorMessage = null;

            if (!m_Configuration.IsValid)
            {
                errorMessage = LicensingServiceConfiguration.InvalidErrorMessage;
                return false;
            }

            // As in FloatingLicensingService, the base address can only be set before the first
            // request.
            m_HttpClient.BaseAddress = m_Configuration.LicensingServiceBaseUrl;
            return true;
        }

        public async Task<bool> Replicate(ProductType? productType)
        {
            try
            {
                var route = Routes.License.SyncV2;
                var query = new List<string>();
                if (!string.IsNullOrEmpty(m_Configuration.Toolset))
                {
                    query.Add($"{Routes.License.QueryParams.ToolSet}={m_Configuration.Toolset}");
                }
                if (productType.HasValue && productType.Value != ProductType.Unknown)
                {
                    query.Add($"{Routes.License.QueryParams.ProductType}={productType.Value}");
                }
                if (query.Count > 0)
                {
                    route += "?" + string.Join("&", query);
                }

                var clientContext = m_ContextProvider.GetClientContext(m_Configuration.ClientContextConfiguration);
                using var requestContent = HttpExtensions.CreateJsonRequestContent(clientContext);
                using var response = await m_HttpClient.PostAsync(new Uri(route, UriKind.Relative), requestContent);
                if (!response.IsSuccessStatusCode)
                {
                    m_Logger.LogWarning("License sync failed - Server response status code: {ResponseStatusCode}", response.StatusCode);
                    return false;
                }

                var licenses = await response.Content.ReadAsAsync<Dictionary<string, string>>();
                if (licenses == null)
                {
                    m_Logger.LogWarning("License sync failed - the response is not a JSON object");
                    return false;
                }

                foreach (var (leaseToken, license) in licenses)
                {
                    // The token becomes the file name, so it must not lead out of the licence folder.
                    if (string.IsNullOrWhiteSpace(leaseToken) || Path.GetFileName(leaseToken) != leaseToken || license == null)
                    {
                        m_Logger.LogWarning("License sync failed - invalid entry for lease token {LeaseToken}", leaseToken);
                        return false;
                    }

                    var filePath = LicensingClientPaths.BuildFloatingLicenseFilePath(leaseToken);
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    await File.WriteAllTextAsync(filePath, license);
                    m_Logger.LogInformation("License for lease {LeaseToken} written to {FilePath}", leaseToken, filePath);
                }

                return true;
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to sync licenses");
                return false;
            }
        }
    }
}
