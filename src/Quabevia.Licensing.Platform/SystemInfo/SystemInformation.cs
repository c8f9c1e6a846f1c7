/*
 * Wraps native "bindings" calls that report the operating system, processor, memory, device name
 * and model, and system language. Each property read makes a new native call. String results have
 * every character outside printable ASCII removed before they are returned. Numeric results pass
 * through unchanged.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Quabevia.Licensing.Platform.SystemInfo
{
    public static class SystemInformation
    {
        private const string k_NativeLibPath = "bindings";

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetOperatingSystem();
        
        [DllImport(k_NativeLibPath)]
        static extern int GetOperatingSystemNumeric();

        [DllImport(k_NativeLibPath)]
        static extern int GetProcessorCount();
        
        [DllImport(k_NativeLibPath)]
        static extern int GetPhysicalMemoryMB();

        /// <summary>
        /// No MarshalAs attribute is given here or on GetDeviceModel, so these two returns use the
        /// default string marshaling, unlike the other string imports.
        /// </summary>
        [DllImport(k_NativeLibPath)]
        static extern string GetDeviceName();

        [DllImport(k_NativeLibPath)]
        static extern string GetDeviceModel();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetProcessorType();

        [DllImport(k_NativeLibPath)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        static extern string GetSystemLanguageISO();

        public static string DeviceName
        {
            get { return ReplaceHexadecimalSymbols(GetDeviceName()); }
        }

        public static string DeviceModel
        {
            get { return ReplaceHexadecimalSymbols(GetDeviceModel()); }
        }

        public static int PhysicalMemoryMB
        {
            get { return GetPhysicalMemoryMB();}
        }

        public static string SystemLanguageISO
        {
            get { return ReplaceHexadecimalSymbols(GetSystemLanguageISO());}
        }

        public static int ProcessorCount
        {
            get { return GetProcessorCount();}
        }

        public static string ProcessorType
        {
            get { return ReplaceHexadecimalSymbols(GetProcessorType());}
        }

        public static string OperatingSystem
        {
            get { return ReplaceHexadecimalSymbols(GetOperatingSystem()); }
        }

        public static int OperatingSystemNumeric
        {
            get { return GetOperatingSystemNumeric(); }
        }

        private static string ReplaceHexadecimalSymbols(string txt)
        {
            // The C# escapes become real characters in the pattern, so the class matches anything
            // outside space through tilde. This includes tabs, newlines and non-ASCII letters. For
            // example, "Intel® Core" becomes "Intel Core".
            string nonPrintablePattern = "([^\x20-\x7E])";
            // The static Replace uses the regex cache, so the compiled pattern is reused across
            // calls. A null result from native code makes Replace throw ArgumentNullException.
            return Regex.Replace(txt , nonPrintablePattern,"",RegexOptions.Compiled);
        }
    }
}
