using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.732.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(TypeName = "ReferenceType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot(ElementName = "Reference", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType
    {
        [XmlIgnore]
        private Collection<TransformType> _transforms;

        [XmlArray("Transforms")]
        [XmlArrayItem("Transform", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public Collection<TransformType> Transforms
        {
            get => _transforms;
            private set => _transforms = value;
        }

        [XmlIgnore]
        public bool TransformsSpecified => Transforms.Count != 0;

        public ReferenceType()
        {
            _transforms = new Collection<TransformType>();
        }

        [Required]
        [XmlElement("DigestMethod")]
        public DigestMethodType DigestMethod { get; set; }

        [Required]
        [XmlElement("DigestValue", DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }

        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("URI")]
        public string URI { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }
    }
}
