using System.Collections.Generic;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Server.Shared.Contracts;

namespace Quabevia.Licensing.Client.Services
{
    public static class ClientContextExtension
    {
        /// <summary>
        /// The context values sent with floating license requests: every key of the provider that
        /// has a non-blank value.
        /// </summary>
        public static IDictionary<string, string> GetContextForFloatingLicense(this IContextProvider contextProvider) =>
            contextProvider.Dump();

        /// <summary>
        /// The client context sent to the licensing server (floating leases, replication).
        /// </summary>
        public static ClientContext GetClientContext(this IContextProvider contextProvider, ClientContextConfiguration configuration)
        {
            // The swap applies only when the key exists with a null value. It writes to the shared
            // configuration, so every later call keeps the Legacy.MachineBinding1 key even if the
            // value appears later.
            if (contextProvider.TryGetValue("Legacy.MachineBinding5", out var machineBind5) &&
                machineBind5 is null)
            {
                configuration.MachineIdentifierKey = "Legacy.MachineBinding1";
            }
            return new ClientContext(
                configuration.UserIdentifierKey,
                configuration.MachineIdentifierKey,
                contextProvider.GetContextForFloatingLicense());
        }
    }
}
