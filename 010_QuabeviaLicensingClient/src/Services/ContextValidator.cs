using System;
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class ContextValidator : IContextValidator
    {
        public ContextValidator() => throw new NotImplementedException();

        public bool IsValidInContext(IContextBoundData contextBoundData, ContextValidation contextValidation = null) => throw new NotImplementedException();
        public ContextValidation GetContextValidation(IEntitlementGroup contextBoundData) => throw new NotImplementedException();
        public void ComputeValidationErrors(IEntitlementGroup entitlementGroup) => throw new NotImplementedException();
    }
}
