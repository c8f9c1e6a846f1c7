using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quabevia.Licensing.Client.Communication;
using Quabevia.Licensing.Client.Configuration;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver.Entitlement.Schema;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Audit
{
    // Maps a context to the user and organization identifiers attached to audit records.
    public delegate (string userId, string organizationId) UserIdentificationDataProvider(IContextProvider contextProvider);
}
