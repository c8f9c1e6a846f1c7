using System;
using System.Collections.Generic;

namespace Quabevia.Licensing.EntitlementContext
{
    /// <summary>
    /// Common contract for all context sources. A key may be listed while its value is null or its
    /// lookup fails, so callers should use TryGetValue rather than assume presence.
    /// </summary>
    public interface IContextProvider
    {
        /// <summary>
        /// Obtain the GUID for the current provider.
        /// </summary>
        Guid ContextId { get; }

        /// <summary>
        /// Retrieves the value with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get. Must not be <c>null</c></param>
        /// <param name="value">When this method returns, contains the value, if the key is found; otherwise, <c>null</c>.</param>
        /// <returns><c>true</c> if the provider contains an element with the specified key; otherwise, <c>false</c></returns>
        bool TryGetValue(string key, out string value);

        /// <summary>
        /// A collection of all keys in the context being provided
        /// </summary>
        IEnumerable<string> Keys { get; }
    }
}
