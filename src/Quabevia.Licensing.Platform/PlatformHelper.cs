using System;
using System.IO;
using System.Linq;

namespace Quabevia.Licensing.Platform
{
    public static class PlatformHelper
    {
        public static IRuntimeInfo RuntimeInfo { get; } = new RuntimeInfo();

        public static int? DropDirectoryOwnership(string path) => new PlatformPermissionService().DropDirectoryOwnership(path);

        /// <summary>
        /// The file a named pipe of this name is reached at, as .NET's NamedPipeClientStream and
        /// NamedPipeServerStream open it: \\.\pipe\NAME on Windows; elsewhere the Unix domain
        /// socket TEMP/CoreFxPipe_NAME, or NAME itself when it is a rooted path.
        /// </summary>
        public static string GetPipeFullPath(string pipeName)
        {
            if (RuntimeInfo.IsWindows)
            {
                return @"\\.\pipe\" + pipeName;
            }

            return Path.IsPathRooted(pipeName) ? pipeName : Path.GetTempPath() + "CoreFxPipe_" + pipeName;
        }

        /// <summary>
        /// The name to give NamedPipeServerStream: Windows takes the bare name, elsewhere the
        /// socket path of <see cref="GetPipeFullPath"/> is given, which .NET uses as it is.
        /// </summary>
        public static string GetServerPipePath(string pipeName)
        {
            return RuntimeInfo.IsWindows ? pipeName : GetPipeFullPath(pipeName);
        }

        /// <summary>
        /// Whether a pipe of this name exists (on Unix: its socket file, which can outlive the server).
        /// </summary>
        public static bool PipeIsAlreadyOpened(string pipeName)
        {
            if (RuntimeInfo.IsWindows)
            {
                return Directory.GetFiles(@"\\.\pipe\").Any(p => string.Equals(p, GetPipeFullPath(pipeName), StringComparison.OrdinalIgnoreCase));
            }

            return File.Exists(GetPipeFullPath(pipeName));
        }
    }
}
