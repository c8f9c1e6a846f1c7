/*
 * Exposes the device identifier, serial number and MAC address reported by the native "bindings"
 * library. Each property read makes a new native call, and nothing is cached. Each result is
 * marshaled from a null-terminated ANSI string.
 */
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform.SystemInfo
{
    public static class OSXSystemInformation
    {
        private const string k_NativeLibPath = "bindings";

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetDeviceUniqueIdentifier();
        
        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetDeviceSerialNumber();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetMacAddress();

        public static string DeviceUniqueIdentifier
        {
            get { return GetDeviceUniqueIdentifier(); }
        }

        public static string DeviceSerialNumber
        {
            get { return GetDeviceSerialNumber();}
        }

        public static string MacAddress
        {
            get { return GetMacAddress();}
        }
    }
}
