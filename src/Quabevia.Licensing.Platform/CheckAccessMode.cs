namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// The mode bits of POSIX access(2).
    /// </summary>
    public enum CheckAccessMode
    {
        W_OK = 2
    }
}
