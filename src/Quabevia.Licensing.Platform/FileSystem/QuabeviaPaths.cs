using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Quabevia.Licensing.Platform.FileSystem
{
    /// <summary>
    /// The folders and files of the licensing client, under the platform's standard folders: the
    /// per-user ones under the local application data folder (on Linux $XDG_DATA_HOME or
    /// ~/.local/share, so they follow HOME), the machine-wide ones under the common application
    /// data folder. Each value is worked out when read.
    /// </summary>
    public static class QuabeviaPaths
    {
        const string k_QuabeviaFolderName = "Quabevia";
        const string k_HubFolderName = "QuabeviaHub";
        const string k_UlfLicenseFileName = "Quabevia_lic.ulf";
        const string k_ConfigFolderName = "config";
        const string k_ServicesConfigFileName = "services-config.json";

        static string GetFolder(Environment.SpecialFolder folder) =>
            Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>Per-user data: licences, activation files, user config, package lists.</summary>
        public static string QuabeviaUserDirectory => Path.Combine(GetFolder(Environment.SpecialFolder.LocalApplicationData), k_QuabeviaFolderName);

        /// <summary>Machine-wide data: the ULF licence and the machine config.</summary>
        public static string QuabeviaCommonDirectory => Path.Combine(GetFolder(Environment.SpecialFolder.CommonApplicationData), k_QuabeviaFolderName);

        /// <summary>The per-user folder of the Hub application (its access token).</summary>
        public static string HubUserDirectory => Path.Combine(GetFolder(Environment.SpecialFolder.ApplicationData), k_HubFolderName);

        public static string LogfileDirectory => Path.Combine(QuabeviaUserDirectory, "logs");

        public static string UlfLicensePath => Path.Combine(QuabeviaCommonDirectory, k_UlfLicenseFileName);

        /// <summary>
        /// The folders searched for licences (their "licenses" subfolder and their ULF file):
        /// machine-wide first, then the user's.
        /// </summary>
        public static IEnumerable<string> LicensePaths => new[] { QuabeviaCommonDirectory, QuabeviaUserDirectory }.Distinct();

        public static string ServicesConfigurationFile => Path.Combine(QuabeviaCommonDirectory, k_ConfigFolderName, k_ServicesConfigFileName);

        public static string UserServicesConfigurationFile => Path.Combine(QuabeviaUserDirectory, k_ConfigFolderName, k_ServicesConfigFileName);

        /// <summary>
        /// Where the services config downloaded for an environment is kept, e.g.
        /// USER/config/remote/services-config.production.json.
        /// </summary>
        public static string GetCachedRemoteServicesConfigurationFilePath(string environmentName) =>
            Path.Combine(QuabeviaUserDirectory, k_ConfigFolderName, "remote", $"services-config.{environmentName.AsNormalizedFileName()}.json");

        /// <summary>
        /// The name of a machine-wide named mutex: "Global\" and the name with characters that a
        /// mutex name cannot hold (on Unix "/") replaced by "_".
        /// </summary>
        public static string GetMutexPath(string mutexName) => @"Global\" + mutexName.AsNormalizedFileName();
    }
}
