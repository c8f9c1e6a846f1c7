namespace Quabevia.Licensing.Client.Configuration
{
    /// <summary>
    /// Options of the current run that services read after start-up.
    /// </summary>
    public interface IRunningOptions
    {
        bool DisableFileWatcher { get; }
        CloudEnvironmentInfo CurrentEnvironmentInfo { get; }
    }
}
