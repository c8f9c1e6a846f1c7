namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// Registers the server executable as a system service; returns the report to print.
    /// </summary>
    public interface IServiceRegistration
    {
        string Register(string serviceName, string serviceDescription, string serverExecutablePath);
    }
}
