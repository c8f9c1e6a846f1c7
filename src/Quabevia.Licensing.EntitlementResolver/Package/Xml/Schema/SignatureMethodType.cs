using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.732.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(TypeName = "SignatureMethodType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot(ElementName = "SignatureMethod", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureMethodType
    {
        [XmlIgnore]
        private Collection<XmlElement> _any;

        [XmlElement("HMACOutputLength")]
        public string HMACOutputLength { get; set; }

        [XmlAnyElement]
        public Collection<XmlElement> Any
        {
            get => _any;
            private set => _any = value;
        }

        [XmlIgnore]
        public bool AnySpecified => Any.Count != 0;

        public SignatureMethodType()
        {
            _any = new Collection<XmlElement>();
        }

        [Required]
        [XmlAttribute("Algorithm")]
        public string Algorithm { get; set; }

        [XmlText]
        public string[] Text { get; set; }
    }
}
