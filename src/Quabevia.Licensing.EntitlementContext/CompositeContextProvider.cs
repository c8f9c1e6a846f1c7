/*
 * Combines child providers into one. Lookups search the children from the last added to the first,
 * so a later child overrides an earlier one for the same key, while Keys merges the keys of all
 * children without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabevia.Licensing.EntitlementContext
{
    public class CompositeContextProvider: IDisposableContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();

        public IList<IContextProvider> ChildProviders { get; } = new List<IContextProvider>();

        public bool TryGetValue(string key, out string value)
        {
            // This is Enumerable.Reverse over the list, so the order of ChildProviders itself is
            // unchanged.
            foreach(var provider in ChildProviders.Reverse())
            {
                if (provider.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        public IEnumerable<string> Keys => ChildProviders.SelectMany(p => p.Keys).Distinct();

        public void Dispose()
        {
            foreach (var childContextProvider in ChildProviders)
            {
                if (childContextProvider is IDisposableContextProvider disposableChildContextProvider)
                {
                    // Only children that implement IDisposableContextProvider are disposed, and
                    // the list is not cleared.
                    disposableChildContextProvider.Dispose();
                }
            }
        }
    }
}
