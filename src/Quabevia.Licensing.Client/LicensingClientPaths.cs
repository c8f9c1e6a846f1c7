using System.IO;
using static Quabevia.Licensing.Platform.FileSystem.QuabeviaPaths;

namespace Quabevia.Licensing.Client
{
    /// <summary>
    /// This class provides paths to file sthat the QuabeviaLicensingClient uses that are not configurable
    /// </summary>
    public class LicensingClientPaths
    {
        /// <summary>
        /// The name of the entitlement license file.
        /// </summary>
        internal const string QuabeviaEntitlementLicenseFileName = "QuabeviaEntitlementLicense.xml";

        /// <summary>
        /// The full path to where the entitlement license file is.
        /// </summary>
        internal static string QuabeviaEntitlementLicenseFilePath => Path.Combine(QuabeviaUserDirectory, "licenses", QuabeviaEntitlementLicenseFileName);

        /// <summary>
        /// Entitlement activation files sit directly in the user directory, not in the "licenses"
        /// subfolder.
        /// </summary>
        internal const string EntitlementAlfName = "licenseActivationFile.alf";

        internal static string EntitlementAlfPath => Path.Combine(QuabeviaUserDirectory, EntitlementAlfName);

        internal const string QuabeviaAlfName = "Quabevia_lic.alf";

        internal static string QuabeviaAlfPath => Path.Combine(QuabeviaUserDirectory, QuabeviaAlfName);

        /// <summary>
        /// Each floating lease gets its own file named after its token, for example token "abc"
        /// gives licenses/abc.xml. The token is used as given, so it must be a valid file name.
        /// </summary>
        public static string BuildFloatingLicenseFilePath(string leaseToken)
        {
            return Path.Combine(QuabeviaUserDirectory, "licenses", leaseToken + ".xml");
        }
    }
}
