/*
 * Answers three fixed keys from the process environment: user name, user domain name and machine
 * name, each read at the time of the call. An exception during a read is logged with the key and
 * reported as false with a null value. Unknown keys return false without logging.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Quabevia.Licensing.EntitlementContext
{
    public class EnvironmentContextProvider : IContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();

        public const string UserKeyName = "EnvironmentUser";
        public const string DomainKeyName = "EnvironmentDomain";
        public const string HostnameKeyName = "EnvironmentHostname";

        private readonly ILogger<EnvironmentContextProvider> m_Logger;


        public EnvironmentContextProvider(ILogger<EnvironmentContextProvider> logger)
        {
            m_Logger = logger;
        }

        public bool TryGetValue(string key, out string value)
        {
            try
            {
                switch (key)
                {
                    case UserKeyName:
                        value = Environment.UserName;
                        return true;
                    case DomainKeyName:
                        value = Environment.UserDomainName;
                        return true;
                    case HostnameKeyName:
                        value = Environment.MachineName;
                        return true;
                    default:
                        value = null;
                        return false;
                }
            }
            catch (Exception ex)
            {
                // The template fills ContextKey with the requested key and ErrorMessage with the
                // exception text, and the exception object is passed as well.
                m_Logger.LogError(ex, "An error occurred while getting value for key '{ContextKey}' in EnvironmentContextProvider. Details: {ErrorMessage}", key, ex.Message);
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Keys lists exactly the three names that TryGetValue answers, so iterating Keys reaches
        /// every value.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                yield return UserKeyName;
                yield return DomainKeyName;
                yield return HostnameKeyName;
            }
        }
    }
}
