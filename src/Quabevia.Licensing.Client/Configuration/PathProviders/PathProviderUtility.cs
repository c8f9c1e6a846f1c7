/*
 * Finds the license files that exist on disk under each directory in QuabeviaPaths.LicensePaths.
 * For each directory, in order, DefaultLicenseFilePaths yields the .xml files in its "licenses"
 * subdirectory and then the fixed .ulf file in the directory itself, if present. The sequence is
 * lazy, so the file system is checked again on every enumeration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.Configuration.PathProviders
{
    internal static class PathProviderUtility
    {
        public const string UlfLicenseFileExtension = ".ulf";
        public const string LicenseFileExtension = ".xml";
        public const string LicensesDirectoryName = "licenses";
        private const string k_UlfLicenseFile = "Quabevia_lic.ulf";

        public static IEnumerable<string> DefaultLicenseFilePaths
        {
            get
            {
                foreach (var directoryPath in QuabeviaPaths.LicensePaths)
                {
                    // Find .xml files
                    var licFiles = GetLicenseFilePaths(directoryPath);
                    foreach (var licFile in licFiles)
                        yield return licFile;

                    // Find .ulf file
                    if (TryGetUlfLicenseFilePath(directoryPath, out var ulfOverwriteLicenseFile))
                        yield return ulfOverwriteLicenseFile;
                }
            }
        }

        private static bool TryGetUlfLicenseFilePath(string directoryPath, out string ulfLicensePath)
        {
            ulfLicensePath = Path.Combine(directoryPath, k_UlfLicenseFile);
            if (File.Exists(ulfLicensePath))
                return true;
            return false;
        }

        private static IEnumerable<string> GetLicenseFilePaths(string directoryPath)
        {
            var licensesDir = Path.Combine(directoryPath, LicensesDirectoryName);
            if (!Directory.Exists(licensesDir))
                return Enumerable.Empty<string>();
            // Collected into a set, whose enumeration order is not defined, so callers get no
            // fixed file order within one directory.
            var licenseSet = Directory.GetFiles(licensesDir, $"*{LicenseFileExtension}").ToHashSet();
            return licenseSet.Any() ? licenseSet : Enumerable.Empty<string>();
        }
    }
}
