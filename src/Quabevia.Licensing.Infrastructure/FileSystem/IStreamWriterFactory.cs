/*
 * Opens an XmlWriter for a path; FileSystem.XmlWriter gives indented output.
 */
namespace Quabevia.Licensing.Infrastructure.FileSystem
{
    public interface IStreamWriterFactory
    {
        System.Xml.XmlWriter CreateXmlWriter(string path);
    }
}
