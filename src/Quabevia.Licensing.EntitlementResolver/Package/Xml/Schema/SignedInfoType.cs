using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.732.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(TypeName = "SignedInfoType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot(ElementName = "SignedInfo", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignedInfoType
    {
        [XmlIgnore]
        private Collection<ReferenceType> _reference;

        [Required]
        [XmlElement("CanonicalizationMethod")]
        public CanonicalizationMethodType CanonicalizationMethod { get; set; }

        [Required]
        [XmlElement("SignatureMethod")]
        public SignatureMethodType SignatureMethod { get; set; }

        [Required]
        [XmlElement("Reference")]
        public Collection<ReferenceType> Reference
        {
            get => _reference;
            private set => _reference = value;
        }

        public SignedInfoType()
        {
            _reference = new Collection<ReferenceType>();
        }

        [XmlAttribute("Id")]
        public string Id { get; set; }
    }
}
