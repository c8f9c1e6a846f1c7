/*
 * Exposes Windows details from the native "bindings" library: OS version string, boot drive
 * serial, BIOS identifier and MAC address, plus a check for whether a given MAC address exists.
 * Each member makes a new native call with no caching. Strings are marshaled as ANSI.
 */
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform.SystemInfo
{
    public static class WindowsSystemInformation
    {
        private const string k_NativeLibPath = "bindings";

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetCurrentOsVersionString();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetBootDriveSerialNumber();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetBIOSIdentifier();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetMacAddress();

        /// <summary>
        /// EntryPoint binds the native export to a private name, so the public wrapper can keep the
        /// export's name. The bool return uses the default 4-byte Win32 BOOL marshaling.
        /// </summary>
        [DllImport(k_NativeLibPath, EntryPoint = "MacAddressExists")]
        private static extern bool MacAddressExistsInternal([MarshalAs(UnmanagedType.LPStr)] string macAddr);

        public static string CurrentOsVersionString
        {
            get { return GetCurrentOsVersionString(); }
        }

        public static string BootDriveSerialNumber
        {
            get { return GetBootDriveSerialNumber(); }
        }

        public static string BIOSIdentifier
        {
            get { return GetBIOSIdentifier(); }
        }

        public static string MacAddress
        {
            get { return GetMacAddress();}
        }

        /// <summary>
        /// The address string is passed unchanged. Any format rules are those of the native side.
        /// </summary>
        public static bool MacAddressExists(string macAddr) => MacAddressExistsInternal(macAddr);
    }
}
