using System.Collections.Generic;
using Quabevia.Licensing.EntitlementContext;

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
    }
}
