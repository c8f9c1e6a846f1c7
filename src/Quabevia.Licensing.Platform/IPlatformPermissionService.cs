namespace Quabevia.Licensing.Platform
{
    public interface IPlatformPermissionService
    {
        /// <summary>
        /// Hands a directory that this process created back to the user who started it; null when
        /// there is nothing to hand back, otherwise 0 or an error code.
        /// </summary>
        int? DropDirectoryOwnership(string path);

        /// <summary>
        /// POSIX access(2): 0 when the access is granted.
        /// </summary>
        int CheckPosixFileAccess(string path, CheckAccessMode mode);

        int OsxExecuteWithPrivilege(string command, string[] arguments);

        int OsxCreateLicenseDirectoryWithAccess(string path);
    }
}
