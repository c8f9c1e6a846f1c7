/*
 * Exposes the device identifier from the native "bindings" library, calling it afresh on each read
 * and marshaling the result as an ANSI C string.
 */
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform.SystemInfo
{
    public static class LinuxSystemInformation
    {
        private const string k_NativeLibPath = "bindings";

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetDeviceUniqueIdentifier();

        public static string DeviceUniqueIdentifier
        {
            get { return GetDeviceUniqueIdentifier(); }
        }
    }
}
