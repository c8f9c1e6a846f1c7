using System;
using System.Xml;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema
{
    // This is the whole subset of the standard xmldsig intended to be used via the EntitlementResolver

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("SignatureType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType
    {

        [RequiredAttribute]
        [XmlElementAttribute("SignedInfo")]
        public SignedInfoType SignedInfo { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("SignatureValue")]
        public SignatureValueType SignatureValue { get; set; }
        [XmlElementAttribute("KeyInfo")]
        public KeyInfoType KeyInfo { get; set; }
        [XmlElementAttribute("Object")]
        public Collection<ObjectType> Object { get; private set; }

        [XmlAttributeAttribute()]
        public string Id { get; set; }

        [XmlIgnoreAttribute()]
        public bool ObjectSpecified => Object.Count != 0;

        public SignatureType()
        {
            Object = new Collection<ObjectType>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("SignedInfoType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("SignedInfo", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignedInfoType
    {
        [RequiredAttribute]
        [XmlElementAttribute("CanonicalizationMethod")]
        public CanonicalizationMethodType CanonicalizationMethod { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("SignatureMethod")]
        public SignatureMethodType SignatureMethod { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("Reference")]
        public Collection<ReferenceType> Reference { get; private set; }

        [XmlAttributeAttribute()]
        public string Id { get; set; }

        public SignedInfoType()
        {
            Reference = new Collection<ReferenceType>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("CanonicalizationMethodType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("CanonicalizationMethod", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class CanonicalizationMethodType
    {
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [RequiredAttribute]
        [XmlAttributeAttribute()]
        public string Algorithm { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;

        public CanonicalizationMethodType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("SignatureMethodType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("SignatureMethod", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureMethodType
    {

        [XmlElementAttribute("HMACOutputLength")]
        public string HMACOutputLength { get; set; }

        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [RequiredAttribute]
        [XmlAttributeAttribute()]
        public string Algorithm { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;

        public SignatureMethodType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("ReferenceType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("Reference", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType
    {

        [XmlArrayAttribute("Transforms")]
        [XmlArrayItemAttribute("Transform", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public Collection<TransformType> Transforms { get; private set; }
        [RequiredAttribute]
        [XmlElementAttribute("DigestMethod")]
        public DigestMethodType DigestMethod { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("DigestValue", DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }

        [XmlAttributeAttribute()]
        public string Id { get; set; }

        [XmlAttributeAttribute()]
        public string URI { get; set; }

        [XmlAttributeAttribute()]
        public string Type { get; set; }

        [XmlIgnoreAttribute()]
        public bool TransformsSpecified => Transforms.Count != 0;

        public ReferenceType()
        {
            Transforms = new Collection<TransformType>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TransformsType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [System.Xml.Serialization.XmlRootAttribute("Transforms", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class TransformsType
    {
        [System.Xml.Serialization.XmlElementAttribute("Transform")]
        [Required]
        public Collection<TransformType> Transform { get; private set; }

        public TransformsType()
        {
            Transform = new Collection<TransformType>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("TransformType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("Transform", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class TransformType
    { 
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }
        [XmlElementAttribute("XPath")]
        public Collection<string> XPath { get; private set; } 

        [RequiredAttribute]
        [XmlAttributeAttribute()]
        public string Algorithm { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;
        [XmlIgnoreAttribute()]
        public bool XPathSpecified => XPath.Count != 0;

        public TransformType()
        {
            Any = new Collection<XmlElement>();
            XPath = new Collection<string>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("DigestMethodType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("DigestMethod", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class DigestMethodType
    {
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [RequiredAttribute]
        [XmlAttributeAttribute()]
        public string Algorithm { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;

        public DigestMethodType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("SignatureValueType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("SignatureValue", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureValueType
    {

        [XmlTextAttribute(DataType = "base64Binary")]
        public byte[] Value { get; set; }

        [XmlAttributeAttribute()]
        public string Id { get; set; }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("KeyInfoType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("KeyInfo", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class KeyInfoType
    {
        [XmlElementAttribute("KeyName")]
        public Collection<string> KeyName { get; private set; }
        [XmlElementAttribute("KeyValue")]
        public Collection<KeyValueType> KeyValue { get; private set; }
        [XmlElementAttribute("RetrievalMethod")]
        public Collection<RetrievalMethodType> RetrievalMethod { get; private set; }
        [XmlElementAttribute("X509Data")]
        public Collection<X509DataType> X509Data { get; private set; }
        [XmlElementAttribute("PGPData")]
        public Collection<PGPDataType> PGPData { get; private set; }
        [XmlElementAttribute("SPKIData")]
        public Collection<SPKIDataType> SPKIData { get; private set; }
        [XmlElementAttribute("MgmtData")]
        public Collection<string> MgmtData { get; private set; }

        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [XmlAttributeAttribute]
        public string Id { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool KeyNameSpecified => KeyName.Count != 0;
        [XmlIgnoreAttribute()]
        public bool KeyValueSpecified => KeyValue.Count != 0;
        [XmlIgnoreAttribute()]
        public bool RetrievalMethodSpecified => RetrievalMethod.Count != 0;
        [XmlIgnoreAttribute()]
        public bool X509DataSpecified => X509Data.Count != 0;
        [XmlIgnoreAttribute()]
        public bool PGPDataSpecified => PGPData.Count != 0;
        [XmlIgnoreAttribute()]
        public bool SPKIDataSpecified => SPKIData.Count != 0;
        [XmlIgnoreAttribute()]
        public bool MgmtDataSpecified => MgmtData.Count != 0;
        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;

        public KeyInfoType()
        {
            KeyName = new Collection<string>();
            KeyValue = new Collection<KeyValueType>();
            RetrievalMethod = new Collection<RetrievalMethodType>();
            X509Data = new Collection<X509DataType>();
            PGPData = new Collection<PGPDataType>();
            SPKIData = new Collection<SPKIDataType>();
            MgmtData = new Collection<string>();
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("KeyValueType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("KeyValue", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class KeyValueType
    {
        [XmlElementAttribute("DSAKeyValue")]
        public DSAKeyValueType DSAKeyValue { get; set; }
        [XmlElementAttribute("RSAKeyValue")]
        public RSAKeyValueType RSAKeyValue { get; set; }
        [XmlAnyElementAttribute]
        public XmlElement Any { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }
    }
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("ObjectType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("Object", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ObjectType
    {
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [XmlAttributeAttribute()]
        public string Id { get; set; }

        [XmlAttributeAttribute()]
        public string MimeType { get; set; }

        [XmlAttributeAttribute()]
        public string Encoding { get; set; }

        [XmlTextAttribute]
        public string[] Text { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnySpecified => Any.Count != 0;

        public ObjectType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("X509DataType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("X509Data", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class X509DataType
    {
        [XmlElementAttribute("X509IssuerSerial")]
        public Collection<X509IssuerSerialType> X509IssuerSerial { get; private set; }
        [XmlElementAttribute("X509SKI", DataType = "base64Binary")]
        public Collection<byte[]> X509SKI { get; private set; }
        [XmlElementAttribute("X509SubjectName")]
        public Collection<string> X509SubjectName { get; private set; }
        [XmlElementAttribute("X509Certificate", DataType = "base64Binary")]
        public Collection<byte[]> X509Certificate { get; private set; }
        [XmlElementAttribute("X509CRL", DataType = "base64Binary")]
        public Collection<byte[]> X509CRL { get; private set; }
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        public X509DataType()
        {
            X509IssuerSerial = new Collection<X509IssuerSerialType>();
            X509SKI = new Collection<byte[]>();
            X509SubjectName = new Collection<string>();
            X509Certificate = new Collection<byte[]>();
            X509CRL = new Collection<byte[]>();
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("X509IssuerSerialType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class X509IssuerSerialType
    {
        [RequiredAttribute]
        [XmlElementAttribute("X509IssuerName")]
        public string X509IssuerName { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("X509SerialNumber", DataType = "integer")]
        public string X509SerialNumber { get; set; }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("RSAKeyValueType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("RSAKeyValue", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class RSAKeyValueType
    {
        [RequiredAttribute]
        [XmlElementAttribute("Modulus", DataType = "base64Binary")]
        public byte[] Modulus { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("Exponent", DataType = "base64Binary")]
        public byte[] Exponent { get; set; }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("DSAKeyValueType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("DSAKeyValue", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class DSAKeyValueType
    {
        [XmlElementAttribute("P", DataType = "base64Binary")]
        public byte[] P { get; set; }
        [XmlElementAttribute("Q", DataType = "base64Binary")]
        public byte[] Q { get; set; }
        [XmlElementAttribute("G", DataType = "base64Binary")]
        public byte[] G { get; set; }
        [RequiredAttribute]
        [XmlElementAttribute("Y", DataType = "base64Binary")]
        public byte[] Y { get; set; }
        [XmlElementAttribute("J", DataType = "base64Binary")]
        public byte[] J { get; set; }
        [XmlElementAttribute("Seed", DataType = "base64Binary")]
        public byte[] Seed { get; set; }
        [XmlElementAttribute("PgenCounter", DataType = "base64Binary")]
        public byte[] PgenCounter { get; set; }
    }

    /// <summary>
    /// The Transforms child is kept as raw elements (Any): typing it would bring a second CLR type
    /// for xmldsig TransformType into the activation licence serializer, which then fails.
    /// </summary>
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("RetrievalMethodType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("RetrievalMethod", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class RetrievalMethodType
    {
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        [XmlAttributeAttribute()]
        public string URI { get; set; }

        [XmlAttributeAttribute()]
        public string Type { get; set; }

        public RetrievalMethodType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("PGPDataType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("PGPData", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class PGPDataType
    {
        [XmlElementAttribute("PGPKeyID", DataType = "base64Binary")]
        public byte[] PGPKeyID { get; set; }
        [XmlElementAttribute("PGPKeyPacket", DataType = "base64Binary")]
        public byte[] PGPKeyPacket { get; set; }
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        public PGPDataType()
        {
            Any = new Collection<XmlElement>();
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("SPKIDataType", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    [XmlRootAttribute("SPKIData", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SPKIDataType
    {
        [XmlElementAttribute("SPKISexp", DataType = "base64Binary")]
        public Collection<byte[]> SPKISexp { get; private set; }
        [XmlAnyElementAttribute]
        public Collection<XmlElement> Any { get; private set; }

        public SPKIDataType()
        {
            SPKISexp = new Collection<byte[]>();
            Any = new Collection<XmlElement>();
        }
    }
}
