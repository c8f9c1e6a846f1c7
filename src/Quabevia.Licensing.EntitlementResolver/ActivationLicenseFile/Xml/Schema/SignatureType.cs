namespace Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema {
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("Signature", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("SignatureType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType {
        
        [RequiredAttribute()]
        [XmlElementAttribute("SignedInfo")]
        public SignedInfoType SignedInfo {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("SignatureValue")]
        public SignatureValueType SignatureValue {
            get;
            set;
        }
        
        [XmlElementAttribute("KeyInfo")]
        public KeyInfoType KeyInfo {
            get;
            set;
        }
        
        [XmlElementAttribute("Object")]
        public Collection<ObjectType> Object {
            get {
                return this._object;
            }
            private set {
                this._object = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool ObjectSpecified {
            get {
                return this.Object.Count != 0;
            }
        }

        public SignatureType() {
            this._object = new Collection<ObjectType>();
        }
        
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<ObjectType> _object;
    }
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("SignedInfo", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("SignedInfoType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class SignedInfoType {
        
        [RequiredAttribute()]
        [XmlElementAttribute("CanonicalizationMethod")]
        public CanonicalizationMethodType CanonicalizationMethod {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("SignatureMethod")]
        public SignatureMethodType SignatureMethod {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("Reference")]
        public Collection<ReferenceType> Reference {
            get {
                return this._reference;
            }
            private set {
                this._reference = value;
            }
        }

        public SignedInfoType() {
            this._reference = new Collection<ReferenceType>();
        }
        
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<ReferenceType> _reference;
    }
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("CanonicalizationMethod", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("CanonicalizationMethodType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class CanonicalizationMethodType {

        [XmlAnyElementAttribute()]
        public Collection<System.Xml.XmlElement> Any {
            get {
                return this._any;
            }
            private set {
                this._any = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool AnySpecified {
            get {
                return this.Any.Count != 0;
            }
        }
        
        public CanonicalizationMethodType() {
            this._any = new Collection<System.Xml.XmlElement>();
        }
        
        [RequiredAttribute()]
        [XmlAttributeAttribute("Algorithm")]
        public string Algorithm {
            get;
            set;
        }

        [XmlTextAttribute()]
        public string[] Text {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<System.Xml.XmlElement> _any;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("SignatureMethod", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("SignatureMethodType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureMethodType {
        
        [XmlElementAttribute("HMACOutputLength")]
        public string HMACOutputLength {
            get;
            set;
        }
        
        [XmlAnyElementAttribute()]
        public Collection<System.Xml.XmlElement> Any {
            get {
                return this._any;
            }
            private set {
                this._any = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool AnySpecified {
            get {
                return this.Any.Count != 0;
            }
        }
        
        public SignatureMethodType() {
            this._any = new Collection<System.Xml.XmlElement>();
        }
        
        [RequiredAttribute()]
        [XmlAttributeAttribute("Algorithm")]
        public string Algorithm {
            get;
            set;
        }
        
        [XmlTextAttribute()]
        public string[] Text {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<System.Xml.XmlElement> _any;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("Reference", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("ReferenceType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType {
        
        [XmlArrayItemAttribute("Transform", Namespace="http://www.w3.org/2000/09/xmldsig#")]
        [XmlArrayAttribute("Transforms")]
        public Collection<TransformType> Transforms {
            get {
                return this._transforms;
            }
            private set {
                this._transforms = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool TransformsSpecified {
            get {
                return this.Transforms.Count != 0;
            }
        }
        
        public ReferenceType() {
            this._transforms = new Collection<TransformType>();
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("DigestMethod")]
        public DigestMethodType DigestMethod {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("DigestValue", DataType="base64Binary")]
        public byte[] DigestValue {
            get;
            set;
        }
        
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }
        
        [XmlAttributeAttribute("URI")]
        public string URI {
            get;
            set;
        }
        
        [XmlAttributeAttribute("Type")]
        public string Type {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<TransformType> _transforms;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("Transforms", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("TransformsType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class TransformsType {
        
        [RequiredAttribute()]
        [XmlElementAttribute("Transform")]
        public Collection<TransformType> Transform {
            get {
                return this._transform;
            }
            private set {
                this._transform = value;
            }
        }

        public TransformsType() {
            this._transform = new Collection<TransformType>();
        }

        [XmlIgnoreAttribute()]
        private Collection<TransformType> _transform;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("Transform", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("TransformType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class TransformType {

        [XmlAnyElementAttribute()]
        public Collection<System.Xml.XmlElement> Any {
            get {
                return this._any;
            }
            private set {
                this._any = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool AnySpecified {
            get {
                return this.Any.Count != 0;
            }
        }
        
        [XmlElementAttribute("XPath")]
        public Collection<string> XPath {
            get {
                return this._xPath;
            }
            private set {
                this._xPath = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool XPathSpecified {
            get {
                return this.XPath.Count != 0;
            }
        }

        public TransformType() {
            this._any = new Collection<System.Xml.XmlElement>();
            this._xPath = new Collection<string>();
        }

        [RequiredAttribute()]
        [XmlAttributeAttribute("Algorithm")]
        public string Algorithm {
            get;
            set;
        }

        [XmlTextAttribute()]
        public string[] Text {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<System.Xml.XmlElement> _any;

        [XmlIgnoreAttribute()]
        private Collection<string> _xPath;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("DigestMethod", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    [XmlTypeAttribute("DigestMethodType", Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class DigestMethodType {

        [XmlAnyElementAttribute()]
        public Collection<System.Xml.XmlElement> Any {
            get {
                return this._any;
            }
            private set {
                this._any = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool AnySpecified {
            get {
                return this.Any.Count != 0;
            }
        }
        
        public DigestMethodType() {
            this._any = new Collection<System.Xml.XmlElement>();
        }
        
        [RequiredAttribute()]
        [XmlAttributeAttribute("Algorithm")]
        public string Algorithm {
            get;
            set;
        }
        
        [XmlTextAttribute()]
        public string[] Text {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        private Collection<System.Xml.XmlElement> _any;
    }
}
