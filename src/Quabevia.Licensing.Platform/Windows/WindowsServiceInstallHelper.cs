/*
 * Creates, describes and starts a Windows service through Service Control Manager calls, and
 * checks whether a named service exists. InstallService runs create, set description and start in
 * that order. Its finally block closes whatever handles were opened. Each failing Win32 call
 * becomes a Win32Exception that carries the last error code and an AdditionalErrorInfo entry in
 * Data.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform.Windows
{
	public static class WindowsServiceInstallHelper
	{
		public static void InstallService(string serviceName, string binPath, string serviceDescription, string username = null, string userPassword = null)
		{
			var serviceHandle = IntPtr.Zero;
			// The full-access mask for the manager. Null machine and database arguments select the
			// local machine's active database.
			const int fullAccess = 0xf003f;
			var scManagerHandle = WindowsAdvancedApi.OpenSCManager(null, null, fullAccess);

			try
			{
				serviceHandle = CreateService(scManagerHandle, serviceName, binPath, username, userPassword);
				SetServiceDescription(serviceHandle, serviceDescription);
				// If setting the description or starting fails, the service that was just created
				// stays registered and the exception propagates.
				StartService(serviceHandle);
			}
			finally
			{
				if (serviceHandle != IntPtr.Zero)
					WindowsAdvancedApi.CloseServiceHandle(serviceHandle);

				WindowsAdvancedApi.CloseServiceHandle(scManagerHandle);
			}
		}

		public static bool IsServiceInstalled(string serviceName)
		{
			// Connect rights are enough to open a service by name for a status query.
			var scManagerHandle = WindowsAdvancedApi.OpenSCManager(null, null, (int)WindowsAdvancedApi.ScmRights.Connect);
			try
			{
				var serviceHandle = WindowsAdvancedApi.OpenService(scManagerHandle, serviceName, WindowsAdvancedApi.ServiceRights.QueryStatus);
				// A zero handle means the open failed for any reason, so a service that exists but
				// cannot be opened also reads as not installed.
				if (serviceHandle == IntPtr.Zero)
					return false;

				WindowsAdvancedApi.CloseServiceHandle(serviceHandle);
				return true;
			}
			finally
			{
				WindowsAdvancedApi.CloseServiceHandle(scManagerHandle);
			}
		}

		private static IntPtr CreateService(IntPtr scManagerHandle, string serviceName, string binPath, string username, string userPassword)
		{
			// All access rights are requested for the new service handle, because the same handle
			// is later used to change its config and start it.
			const int serviceAllAccess = 0xF01FF;
			// The display name is the service name. The binary path is wrapped in quotes so that
			// spaces in it survive. A null username runs the service under the default LocalSystem
			// account, and the service is set to start automatically.
			var serviceHandle = WindowsAdvancedApi.CreateService(scManagerHandle, serviceName, serviceName, serviceAllAccess,
				(int)WindowsAdvancedApi.ServiceType.Win32OwnProcess,
				(int)WindowsAdvancedApi.ServiceBootFlag.AutoStart,
				(int)WindowsAdvancedApi.ServiceError.Normal, $"\"{binPath}\"", null, IntPtr.Zero, null, username, userPassword);

			if (serviceHandle == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error()) { Data = { { "AdditionalErrorInfo", "Error in the service creation" } } };
			}

			return serviceHandle;
		}

		private static void SetServiceDescription(IntPtr serviceHandle, string description)
		{
			var serviceDes = new WindowsAdvancedApi.SERVICE_DESCRIPTION {
				description = Marshal.StringToHGlobalUni(description)
			};
			var success = WindowsAdvancedApi.ChangeServiceConfig2(serviceHandle, (uint)WindowsAdvancedApi.InfoLevel.Description, ref serviceDes);

			// Freed before success is checked, so the memory is released on both the success and
			// the failure path.
			Marshal.FreeHGlobal(serviceDes.description);
			if (!success)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error()){ Data = { {"AdditionalErrorInfo", "Error when setting the service description"} } };
			}
		}

		private static void StartService(IntPtr serviceHandle)
		{
			// Starts the service with no arguments.
			var success = WindowsAdvancedApi.StartService(serviceHandle, 0, null);

			if (!success)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error()){ Data = { {"AdditionalErrorInfo", "Error when starting the service"} } };
			}
		}
	}
}
