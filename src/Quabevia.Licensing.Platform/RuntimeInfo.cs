/*
 * Answers each query from the .NET OperatingSystem and RuntimeInformation APIs when it is read;
 * nothing is cached.
 */
using System;
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// <see cref="IRuntimeInfo"/> of the running process.
    /// </summary>
    public class RuntimeInfo : IRuntimeInfo
    {
        public bool IsWindows => OperatingSystem.IsWindows();
        public bool IsLinux => OperatingSystem.IsLinux();
        public bool IsOSX => OperatingSystem.IsMacOS();
        /// <summary>
        /// Windows 11 also reports major version 10, so this is true on Windows 11 as well.
        /// </summary>
        public bool IsWindows10OrGreater => OperatingSystem.IsWindowsVersionAtLeast(10);
        public string OSVersion => RuntimeInformation.OSDescription;
    }
}
