namespace Quabevia.Licensing.Infrastructure.FileSystem
{
    /// <summary>
    /// Writes indented UTF-8 XML to a file, replacing what was there.
    /// </summary>
    public class XmlWriter : IStreamWriterFactory
    {
        public System.Xml.XmlWriter CreateXmlWriter(string path) =>
            System.Xml.XmlWriter.Create(path, new System.Xml.XmlWriterSettings { Indent = true });
    }
}
