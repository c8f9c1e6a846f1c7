namespace Quabevia.Licensing.Platform
{
    /// <summary>
    /// Writes the given lines to a file.
    /// </summary>
    public interface IWriter
    {
        void Write(string path, string[] contents);
    }
}
