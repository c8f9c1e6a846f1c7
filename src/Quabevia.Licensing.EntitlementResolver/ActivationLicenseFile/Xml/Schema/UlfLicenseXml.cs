/*
 * Builds the license file XML for this root object and writes it out. SetSystemInfo fills
 * SystemInfo from a context provider plus a caller-supplied user name and version. ToXmlDocument
 * serializes the whole object, then builds a new document with a fixed child order and layout, and
 * Save writes that document to a stream. The serialized output is parsed twice, once keeping
 * whitespace and once dropping it. License is copied from the whitespace-keeping copy, so its
 * formatting survives, while SystemInfo, TimeStamp and Signature come from the other copy.
 * SystemInfo must be set before ToXmlDocument for it to reach the output.
 */
namespace Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Licensing.EntitlementResolver.License.Xml.Schema;
    using Licensing.EntitlementResolver.Xml;
    using Licensing.EntitlementContext;
    using System.Threading.Tasks;

#pragma warning disable 1591

    [Serializable]
    [XmlRootAttribute("root", Namespace="")]
    [XmlType("root", Namespace="", AnonymousType=true)]
    public partial class UlfLicenseXml : Root
    {
        /// <summary>
        /// Written into SystemInfo.SupportedLicenseVersion by SetSystemInfo.
        /// </summary>
        const string k_QuabeviaLicenseVersionCompatibility = "6.x";
        const string k_NewLine = "\n";
        const string k_Indent = "    ";

        public void SetSystemInfo(
            IContextProvider contextProvider,
            string userName,
            string quabeviaVersion)
        {
            // Replaces any earlier SystemInfo as a whole; every context-derived field uses
            // GetValueOrNull with a fixed key, so a key the provider lacks presumably leaves that
            // field null.
            this.SystemInfo = new SystemInfo
            {
                ComputerModel = contextProvider.GetValueOrNull("DeviceModel"),
                IsoCode = contextProvider.GetValueOrNull("SystemLanguageISO"),
                ComputerName = contextProvider.GetValueOrNull("DeviceName"),
                OperatingSystem = contextProvider.GetValueOrNull("OperatingSystem"),
                ProcessorCount = contextProvider.GetValueOrNull("ProcessorCount"),
                ProcessorType = contextProvider.GetValueOrNull("ProcessorType"),
                UserName = userName,
                OperatingSystemNumeric = contextProvider.GetValueOrNull("OperatingSystemNumeric"),
                PhysicalMemoryMB = contextProvider.GetValueOrNull("PhysicalMemoryMB"),
                UnityVersion = quabeviaVersion,
                SupportedLicenseVersion = k_QuabeviaLicenseVersionCompatibility,
            };
        }

        public XmlDocument ToXmlDocument()
        {
            // Serialize Data
            var serializer = new XmlSerializer(typeof(UlfLicenseXml));
            using (var stream = new MemoryStream()) {
                // leaveOpen is true so the MemoryStream survives the writer's disposal and can be
                // rewound and read below; disposing the writers first flushes all bytes into it.
                using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, 4096, true)) {
                    using (var xmlWriter = XmlWriter.Create(streamWriter, new XmlWriterSettings() {
                                OmitXmlDeclaration = false,
                                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                                Indent = true,
                                IndentChars = k_Indent,
                                NewLineChars = k_NewLine,
                            })) {
                        serializer.Serialize(xmlWriter, this);
                    }
                }

                // Load Documents using a stream
                stream.Position = 0;
                // Position is reset before each Load because the previous read leaves it at the
                // end.
                var doc1 = new XmlDocument() { PreserveWhitespace = true };
                doc1.Load(stream);
                stream.Position = 0;
                var doc2 = new XmlDocument() { PreserveWhitespace = false };
                doc2.Load(stream);

                // Combine Documents
                var doc = new XmlDocument() { PreserveWhitespace = true };
                // The new root is created bare, so namespace declarations the serializer put on
                // its root element are not carried over.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                var nodeRoot = doc.CreateElement("root");
                doc.AppendChild(nodeRoot);
                nodeRoot.Attributes.RemoveAll();

                // The order of these appends fixes the child order: SystemInfo, TimeStamp, a
                // newline-plus-indent text node, License, then Signature.
                nodeRoot.TryAppendExternalChild(doc2, "/root/SystemInfo");
                nodeRoot.TryAppendExternalChild(doc2, "/root/TimeStamp");

                // Fixing indent issue for whilelist features
                nodeRoot.AppendChild(doc.CreateTextNode(k_NewLine + k_Indent));

                nodeRoot.TryAppendExternalChild(doc1, "/root/License");

                // For signed license, ULS 4 requires strictly specific format for the signature section:
                // it must follow the format of [ License ] - {Line Break} - [ Signature ] and nothing else
                var ns = new XmlNamespaceManager(doc2.NameTable);
                ns.AddNamespace("xmldsig", "http://www.w3.org/2000/09/xmldsig#");
                // SelectSingleNode returns only the first match, so at most one Signature is
                // copied even though Root.Signature is a collection.
                var nodeSignature = doc2.DocumentElement.SelectSingleNode($"/root/xmldsig:Signature", ns);
                if (nodeSignature != null) {
                    nodeSignature = doc.ImportNode(nodeSignature, true);
                    var signatureValue = (XmlElement)nodeSignature["SignatureValue"];
                    string data = signatureValue.InnerText;
                    var builder = new StringBuilder();
                    // Inserts a newline before every 76th character, never before the first or
                    // after the last; a 200-character value becomes lines of 76, 76 and 48.
                    for (int i = 0; i < data.Length; i++) {
                        if (i>0 && i % 76 == 0) {
                            builder.Append(k_NewLine);
                        }
                        builder.Append(data[i]);
                    }
                    signatureValue.InnerText = builder.ToString();
                    nodeRoot.AppendChild(nodeSignature);
                }

                return doc;
            }
        }

        public Task Save(Stream destination)
        {
            // The document is built synchronously before the returned write task starts.
            return this.ToXmlDocument().SaveWithoutSelfClosingTagSpaces(destination);
        }
    }

#pragma warning restore 1591
}
