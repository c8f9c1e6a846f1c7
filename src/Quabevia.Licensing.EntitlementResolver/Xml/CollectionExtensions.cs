/*
 * Appends each item of a sequence to a Collection<T> in order through its Add method, because
 * Collection<T> has no AddRange of its own.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Quabevia.Licensing.EntitlementResolver.Xml
{
    public static class CollectionExtensions
    {

        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
