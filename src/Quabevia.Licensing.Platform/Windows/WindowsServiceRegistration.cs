/*
 * Registers a server executable as a Windows service under a given account and returns a readable
 * report. When a service with that name already exists, nothing is changed, and the report instead
 * lists the sc.exe commands that remove the existing service. It also offers a helper that returns
 * the current process identity's name.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace Quabevia.Licensing.Platform.Windows
{
	public class WindowsServiceRegistration : IServiceRegistration
	{
		private WindowsUser m_WindowsUser;

		public WindowsServiceRegistration(WindowsUser windowsUser)
		{
			m_WindowsUser = windowsUser;
		}

		public string Register(string serviceName, string serviceDescription, string serverExecutablePath)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentNullException("serviceName should not be empty");

			if (string.IsNullOrEmpty(serviceDescription))
				throw new ArgumentNullException("serviceDescription should not be empty");

			if (string.IsNullOrEmpty(serverExecutablePath))
				throw new ArgumentNullException("serverExecutablePath should not be empty");

			// Only the folder that contains the executable must exist. The executable file itself
			// is not checked.
			if (!Directory.Exists(Path.GetDirectoryName(serverExecutablePath)))
				throw new DirectoryNotFoundException("serverExecutablePath should exist");

			var outputStr = new StringBuilder();
			// An existing service is reported in the returned text rather than thrown. Errors
			// during install still surface as Win32Exception from the helper.
			if (!WindowsServiceInstallHelper.IsServiceInstalled(serviceName))
			{
				WindowsServiceInstallHelper.InstallService(serviceName, serverExecutablePath, serviceDescription, m_WindowsUser.Username,
					m_WindowsUser.Password);
				outputStr.AppendLine("Windows service installation successful!");
				outputStr.AppendLine("Service Name = " + serviceName);
				outputStr.AppendLine("Description = " + serviceDescription);
			}
			else
			{
				outputStr.AppendLine("Could not install service because: Windows service with name " + serviceName + " already exist");
				outputStr.AppendLine("Run the following commands from console with admin privileges to remove the existing service before the installation");
				outputStr.AppendLine("sc.exe stop " + serviceName);
				outputStr.AppendLine("sc.exe delete " + serviceName);
			}

			return outputStr.ToString();
		}

		/// <summary>
		/// Returns the name of the Windows identity the process runs as. The identity is disposed
		/// when the method ends.
		/// </summary>
		public static string GetCurrentUserName()
		{
			using var windowsIdentity = WindowsIdentity.GetCurrent();
			return windowsIdentity.Name;
		}
	}
}
