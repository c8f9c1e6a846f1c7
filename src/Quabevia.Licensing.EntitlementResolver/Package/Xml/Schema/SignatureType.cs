using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.732.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(TypeName = "SignatureType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot(ElementName = "Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType
    {
        [XmlIgnore]
        private Collection<ObjectType> _object;

        [Required]
        [XmlElement("SignedInfo")]
        public SignedInfoType SignedInfo { get; set; }

        [Required]
        [XmlElement("SignatureValue")]
        public SignatureValueType SignatureValue { get; set; }

        [XmlElement("KeyInfo")]
        public KeyInfoType KeyInfo { get; set; }

        [XmlElement("Object")]
        public Collection<ObjectType> Object
        {
            get => _object;
            private set => _object = value;
        }

        [XmlIgnore]
        public bool ObjectSpecified => Object.Count != 0;

        public SignatureType()
        {
            _object = new Collection<ObjectType>();
        }

        [XmlAttribute("Id")]
        public string Id { get; set; }
    }
}
