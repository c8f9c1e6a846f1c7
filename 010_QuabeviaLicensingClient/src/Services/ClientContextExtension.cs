namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Currently declares no members.
    /// </summary>
    public static class ClientContextExtension
    {
    }
}
