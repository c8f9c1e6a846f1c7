/*
 * Shared signature error messages, plus a seven-day constant named as a grace period for
 * expiration dates.
 */
namespace Quabevia.Licensing.EntitlementResolver {
    public static class EntitlementConstants {
        public const string ErrorInvalidSignature = "The digital signature is invalid.";
        public const string ErrorSignatureElementNotFound = "Signature element not found in XML document";
        public const int    ExpirationDateGracePeriodInDays = 7;
    }
}
