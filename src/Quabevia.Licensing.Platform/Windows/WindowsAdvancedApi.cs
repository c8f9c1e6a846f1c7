/*
 * Declares P/Invoke signatures and the few Win32 constant values needed to register a Windows
 * service: open the service control manager, create or open a service, set its description and
 * start it. Handles returned by OpenSCManager, CreateService and OpenService are released with
 * CloseServiceHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform.Windows
{
    /// <summary>
    /// The service control manager functions of advapi32.
    /// </summary>
    public static class WindowsAdvancedApi
    {
        const string k_AdvApi = "advapi32.dll";

        public enum InfoLevel : uint
        {
            /// <summary>
            /// SERVICE_CONFIG_DESCRIPTION, the info level ChangeServiceConfig2 takes together with
            /// a SERVICE_DESCRIPTION.
            /// </summary>
            Description = 1
        }

        public enum ScmRights
        {
            Connect = 0x0001
        }

        public enum ServiceRights
        {
            QueryStatus = 0x0004
        }

        public enum ServiceType
        {
            /// <summary>
            /// SERVICE_WIN32_OWN_PROCESS: the service runs alone in its own process.
            /// </summary>
            Win32OwnProcess = 0x00000010
        }

        public enum ServiceBootFlag
        {
            /// <summary>
            /// SERVICE_AUTO_START: the service control manager starts it at system boot.
            /// </summary>
            AutoStart = 0x00000002
        }

        public enum ServiceError
        {
            Normal = 0x00000001
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_DESCRIPTION
        {
            /// <summary>
            /// Points to a null-terminated UTF-16 string in unmanaged memory, which the caller
            /// allocates and frees.
            /// </summary>
            public IntPtr description;
        }

        /// <summary>
        /// desiredAccess is an int, so ScmRights values are cast; IntPtr.Zero means failure, and
        /// Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport(k_AdvApi, EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport(k_AdvApi, EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, ServiceRights desiredAccess);

        [DllImport(k_AdvApi, EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, int desiredAccess, int serviceType,
            int startType, int errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
            string serviceStartName, string password);

        [DllImport(k_AdvApi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// infoLevel is a uint, so InfoLevel values need a cast.
        /// </summary>
        [DllImport(k_AdvApi, EntryPoint = "ChangeServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, ref SERVICE_DESCRIPTION info);

        [DllImport(k_AdvApi, EntryPoint = "StartServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors);
    }
}
