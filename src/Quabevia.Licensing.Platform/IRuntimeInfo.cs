namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// The operating system the client runs on.
    /// </summary>
    public interface IRuntimeInfo
    {
        bool IsWindows { get; }
        bool IsLinux { get; }
        bool IsOSX { get; }
        bool IsWindows10OrGreater { get; }
        string OSVersion { get; }
    }
}
