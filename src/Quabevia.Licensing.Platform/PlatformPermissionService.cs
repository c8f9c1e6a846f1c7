using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Quabevia.Licensing.Platform
{
    public class PlatformPermissionService : IPlatformPermissionService
    {
        [DllImport("libc", SetLastError = true)]
        static extern int access(string pathname, int mode);

        [DllImport("libc", SetLastError = true)]
        static extern int chown(string pathname, uint owner, uint group);

        [DllImport("libc")]
        static extern uint geteuid();

        /// <summary>
        /// A directory created by a process that sudo started as root belongs to root; it is given
        /// to the user who ran sudo (SUDO_UID/SUDO_GID) so that later runs as that user can write
        /// to it. Anywhere else nothing changes and null is returned.
        /// </summary>
        public int? DropDirectoryOwnership(string path)
        {
            if (OperatingSystem.IsWindows() || geteuid() != 0)
            {
                return null;
            }

            if (!uint.TryParse(Environment.GetEnvironmentVariable("SUDO_UID"), out var uid) ||
                !uint.TryParse(Environment.GetEnvironmentVariable("SUDO_GID"), out var gid))
            {
                return null;
            }

            return chown(path, uid, gid) == 0 ? 0 : Marshal.GetLastPInvokeError();
        }

        public int CheckPosixFileAccess(string path, CheckAccessMode mode)
        {
            return access(path, (int)mode);
        }

        /// <summary>
        /// Runs the command as administrator through the macOS authorization prompt and returns its
        /// exit code.
        /// </summary>
        public int OsxExecuteWithPrivilege(string command, string[] arguments)
        {
            var shellCommand = string.Join(" ", new[] { command }.Concat(arguments ?? Array.Empty<string>())
                .Select(a => "'" + a.Replace("'", "'\\''") + "'"));
            var appleScriptString = shellCommand.Replace("\\", "\\\\").Replace("\"", "\\\"");

            var startInfo = new ProcessStartInfo("/usr/bin/osascript") { UseShellExecute = false };
            startInfo.ArgumentList.Add("-e");
            startInfo.ArgumentList.Add($"do shell script \"{appleScriptString}\" with administrator privileges");
            using var process = Process.Start(startInfo);
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Creates the directory as administrator, writable for every user.
        /// </summary>
        public int OsxCreateLicenseDirectoryWithAccess(string path)
        {
            return OsxExecuteWithPrivilege("/bin/mkdir", new[] { "-p", "-m", "777", path });
        }
    }
}
