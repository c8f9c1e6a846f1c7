/*
 * Wraps a failure while building a context provider and keeps the original exception as inner.
 */
using System;

namespace Quabevia.Licensing.EntitlementContext
{
    public class ContextProviderException : Exception
    {
        public ContextProviderException(string message, Exception innerException) : base(message, innerException) { }
    }
}
