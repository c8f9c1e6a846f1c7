/*
 * Per-connection context built on IContextProvider. Protocol version, user agent and session id
 * are read-only here, while the correlation, license session, organization, PACL and grant-cache
 * values are settable. IMutablePipeContext adds Update for the read-only handshake values.
 */
using System;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.EntitlementContext;

namespace Quabevia.Licensing.Client.Communication
{
    public interface IPipeContext : IContextProvider
    {
        string ProtocolVersion { get; }
        string UserAgent { get; }
        string SessionId { get; }
        string ExternalCorrelationId { get; set; }
        string LicenseSessionId { get; set; }
        string OrgId { get; set; }
        /// <summary>
        /// Write-only: callers can set the project id but cannot read it back through this
        /// interface.
        /// </summary>
        string ProjectId { set; }
        bool EnablePacl { get; set; }
        EntitlementGrantCache EntitlementGrantCache { get; set; }
        event Action<string, string, string> OnPipeContextUpdated;
    }


    public interface IMutablePipeContext : IPipeContext
    {
        void Update(string protocolVersion, string userAgent, string externalCorrelationId = null);
    }
}
