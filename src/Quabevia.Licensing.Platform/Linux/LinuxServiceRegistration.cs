/*
 * Registers a server executable as a systemd service. It writes a unit file named after the
 * lowercased service name, then enables the service, starts it and checks that it is running, all
 * through bash commands. The method returns a readable progress report. Only argument validation
 * throws. Command failures are written into the report.
 */
using System;
using System.IO;
using System.Text;

namespace Quabevia.Licensing.Platform.Linux
{
    public class LinuxServiceRegistration : IServiceRegistration
    {
        string m_UserName;
        IWriter m_Writer;
        ICmdService m_CmdService;

        public LinuxServiceRegistration(string userName, IWriter writer, ICmdService cmdService)
        {
            m_UserName = userName;
            m_Writer = writer;
            m_CmdService = cmdService;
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
            var serviceNameLower = serviceName.ToLowerInvariant();
            // Shell single-quote escaping turns each ' into '\'' so the name passes to bash as one
            // word. For example, my'svc becomes 'my'\''svc'.
            var quotedServiceName = "'" + serviceNameLower.Replace("'", "'\\''") + "'";

            const string k_ServiceDir = "/etc/systemd/system";

            // The unit starts the executable through /usr/bin/env with its path quoted, restarts
            // it 10 seconds after any exit, stops it with SIGINT and runs it as the configured
            // user.
            var contents = new[]
            {
                "[Unit]",
                "Description=" + serviceDescription,
                string.Empty,
                "[Service]",
                "Type=simple",
                "ExecStart=/usr/bin/env \"" + serverExecutablePath + "\"",
                "Restart=always",
                "RestartSec=10",
                "KillSignal=SIGINT",
                "SyslogIdentifier=" + serviceNameLower,
                "User=" + m_UserName,
                "Environment=ASPNETCORE_ENVIRONMENT=Production",
                string.Empty,
                "[Install]",
                "WantedBy=multi-user.target",
            };

            var fileName = serviceNameLower + ".service";
            var path = Path.Combine(k_ServiceDir, fileName);

            // The unit file goes directly into the system unit folder, so the writer needs
            // permission to write there.
            m_Writer.Write(path, contents);

            outputStr.Append("Enabling service to start automatically after (re)boot ... ");
            string output;
            if (m_CmdService.RunInBash($"systemctl enable {quotedServiceName}", out output) != 0)
            {
                outputStr.AppendLine($"ERROR: Enabling service failed: {output}");
            }
            else
            {
                outputStr.AppendLine("Done");
            }

            outputStr.Append("Starting service ... ");
            if (m_CmdService.RunInBash($"systemctl start {quotedServiceName}", out output) != 0)
            {
                outputStr.AppendLine($"ERROR: Starting service failed: {output}");
            }
            else
            {
                outputStr.AppendLine("Done");
            }

            // The one-second sleep gives systemd time to start the service. grep exits nonzero
            // when no "active (running)" line appears, and that is reported as not running.
            if (m_CmdService.RunInBash($"sleep 1; systemctl status {quotedServiceName} | grep -A3 \"active (running)\"", out output) != 0)
            {
                outputStr.AppendLine("ERROR: Service is not running. Check server logs.");
            }
            else
            {
                outputStr.AppendLine(fileName + " has been successfully created and running.");
            }

            return outputStr.ToString();
        }
    }
}
