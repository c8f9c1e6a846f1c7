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
    [XmlType(TypeName = "TransformsType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRoot(ElementName = "Transforms", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class TransformsType
    {
        [XmlIgnore]
        private Collection<TransformType> _transform;

        [Required]
        [XmlElement("Transform")]
        public Collection<TransformType> Transform
        {
            get => _transform;
            private set => _transform = value;
        }

        public TransformsType()
        {
            _transform = new Collection<TransformType>();
        }
    }
}
