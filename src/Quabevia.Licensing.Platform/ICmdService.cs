namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// Runs a shell command; returns its exit code and gives its output.
    /// </summary>
    public interface ICmdService
    {
        int RunInBash(string command, out string output);
    }
}
