using System;

namespace Quabevia.Licensing.EntitlementContext
{
    /// <summary>
    /// A context provider that holds resources to release.
    /// </summary>
    public interface IDisposableContextProvider : IContextProvider, IDisposable
    {
    }
}
