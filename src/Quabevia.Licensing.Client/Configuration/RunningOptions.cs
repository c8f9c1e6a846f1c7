/*
 * Options for one run, set once in the constructor and only read afterwards.
 */
namespace Quabevia.Licensing.Client.Configuration
{
    public class RunningOptions : IRunningOptions
    {
        /// <summary>
        /// A null or blank cloud environment selects production.
        /// </summary>
        public RunningOptions(bool disableFileWatcher, string cloudEnvironment)
        {
            DisableFileWatcher = disableFileWatcher;
            // The environment is trimmed and its lower-case Name is derived here.
            CurrentEnvironmentInfo = new CloudEnvironmentInfo(cloudEnvironment);
        }

        public bool DisableFileWatcher { get; }

        public CloudEnvironmentInfo CurrentEnvironmentInfo { get; }
    }
}
