/*
 * Answers two fixed keys from Active Directory: the current user's principal name and the current
 * domain's name. Each value is looked up again on every TryGetValue call and is not stored. Any
 * exception from a lookup is logged with the key and turned into a false result with a null value,
 * so callers see a failed lookup the same way as an unknown key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace Quabevia.Licensing.EntitlementContext
{
    public class ActiveDirectoryUserIdentityContextProvider:IContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();

        public const string UserKeyName = "ActiveDirectoryUser";
        public const string DomainKeyName = "ActiveDirectoryDomain";

        private readonly ILogger<ActiveDirectoryUserIdentityContextProvider> m_Logger;


        public ActiveDirectoryUserIdentityContextProvider(ILogger<ActiveDirectoryUserIdentityContextProvider> logger)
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
                        // UserPrincipal.Current opens a principal context, and disposing both the
                        // principal and its Context releases that connection after each read.
                        using (var user = UserPrincipal.Current)
                        using (user.Context)
                            value = user.UserPrincipalName;
                        return true;
                    case DomainKeyName:
                        using (var domain = Domain.GetCurrentDomain())
                            value = domain.Name;
                        return true;
                    // Any other key returns false without touching the directory, and Keys lists
                    // only these two names.
                    default:
                        value = null;
                        return false;
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "An error occurred while getting value for key '{ContextKey}' in ActiveDirectoryUserIdentityContextProvider. Details: {ErrorMessage}", key, ex.Message);
                value = null;
                return false;
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                yield return UserKeyName;
                yield return DomainKeyName;
            }
        }
    }
}
