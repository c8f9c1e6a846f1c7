using System;
using System.Collections.Generic;

namespace Quabevia.Licensing.EntitlementResolver {
    /// <summary>
    /// Data that applies only in a context: the key/value pairs in RequiredContext must match the
    /// current context, and the data is bounded in time by ValidFrom/ValidTo (null is open).
    /// </summary>
    public interface IContextBoundData {
        string Identifier { get; }
        IEnumerable<KeyValuePair<string, string>> RequiredContext { get; }
        DateTime? ValidFrom { get; }
        DateTime? ValidTo { get; }
        DateTime? UpdateDate { get; }
        string Path { get; }
    }
}
