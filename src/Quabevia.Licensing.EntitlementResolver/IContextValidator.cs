/*
 * IsValidInContext takes an optional ContextValidation that defaults to null. GetContextValidation
 * produces one for a group, and ComputeValidationErrors works on a whole group.
 */
namespace Quabevia.Licensing.EntitlementResolver {
    public interface IContextValidator {
        bool IsValidInContext(IContextBoundData contextBoundData, ContextValidation contextValidation = null);
        ContextValidation GetContextValidation(IEntitlementGroup contextBoundData);
        void ComputeValidationErrors(IEntitlementGroup entitlementGroup);
    }
}
