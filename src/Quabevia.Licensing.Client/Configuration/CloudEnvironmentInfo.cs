namespace Quabevia.Licensing.Client.Configuration
{
    /// <summary>
    /// The cloud environment the client talks to. FullName is the value as given (logs, analytics,
    /// the "currentEnvironment" config value); Name is its lower-case form used in file and URL
    /// names, so building an instance from FullName gives back the same Name.
    /// </summary>
    public class CloudEnvironmentInfo
    {
        private const string DefaultEnvironment = "production";

        public CloudEnvironmentInfo(string environment)
        {
            FullName = string.IsNullOrWhiteSpace(environment) ? DefaultEnvironment : environment.Trim();
            Name = FullName.ToLowerInvariant();
        }

        public string Name { get; }

        public string FullName { get; }

        public override string ToString() => FullName;
    }
}
