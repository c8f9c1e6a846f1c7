using System.Collections.Generic;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver {
    /// <summary>
    /// Outcome of checking an entitlement group's required context against the current context.
    /// It is sent to analytics, so BindingMismatches names the mismatched keys but must not hold
    /// the binding values themselves.
    /// </summary>
    public class ContextValidation {
        public LicenseType? LicenseType { get; set; }
        public bool IsServerLicense { get; set; }
        /// <summary>The licence requires no context keys.</summary>
        public bool NoKeyInLicenseContext { get; set; }
        /// <summary>None of the licence's context keys is known in the current context.</summary>
        public bool NoLicenseContextKeySupported { get; set; }
        public bool IsLegacyMachineBindingFailedValidation { get; set; }
        public bool IsNonLegacyMachineBindingRelatedFailedValidation { get; set; }
        public IDictionary<string, string> BindingMismatches { get; set; }
    }
}
