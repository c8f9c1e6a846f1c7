/*
 * Audits each entitlement request as a single information-level structured log entry with the pipe
 * session details, the requested entitlement and the grant result.
 */
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Client.Communication;

namespace Quabevia.Licensing.Client.Audit
{
    public sealed class LoggerAuditService : IAuditService
    {
        readonly ILogger<LoggerAuditService> m_AuditLogger;

        public LoggerAuditService(ILogger<LoggerAuditService> auditLogger)
        {
            m_AuditLogger = auditLogger;
        }

        public void AuditEntitlementRequest(IContextProvider context, IPipeContext pipeContext, string requestedEntitlement, bool isLicensedPackage, bool hasBeenGranted, string entitlementGroupId)
        {
            // The licensed-package flag is passed pre-formatted with a trailing comma and
            // left-aligned to 7 characters, so "True," gets two spaces and "False," one, keeping
            // the text after it aligned.
            m_AuditLogger.LogInformation(
                "User Agent: [{UserAgent}], Protocol version: [{IpcProtocolVersion}], Session Id: [{IpcSessionId}], Licensed Package: {IsLicensedPackage,-7}Entitlement requested: [{RequestedEntitlement}], Result: [granted: {HasBeenGranted}, group: {EntitlementGroupId}]",
                pipeContext.UserAgent, pipeContext.ProtocolVersion, pipeContext.SessionId, $"{isLicensedPackage},", requestedEntitlement, hasBeenGranted, entitlementGroupId
            );
        }
    }
}
