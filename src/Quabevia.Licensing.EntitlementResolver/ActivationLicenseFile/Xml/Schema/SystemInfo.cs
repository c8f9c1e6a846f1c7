#pragma warning disable 1591
namespace Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema {
    using System.Xml.Serialization;
    /// <summary>
    /// Machine and product description sent in activation requests; every value is optional text.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("SystemInfo", Namespace="")]
    public class SystemInfo {
        [System.Xml.Serialization.XmlElementAttribute("ProductName")]
        public string ProductName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ProductVersion")]
        public string ProductVersion {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ComputerModel")]
        public string ComputerModel {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("IsoCode")]
        public string IsoCode {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ComputerName")]
        public string ComputerName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("OperatingSystem")]
        public string OperatingSystem {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ProcessorCount")]
        public string ProcessorCount {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ProcessorType")]
        public string ProcessorType {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UserName")]
        public string UserName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("OperatingSystemNumeric")]
        public string OperatingSystemNumeric {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("PhysicalMemoryMB")]
        public string PhysicalMemoryMB {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UnityVersion")]
        public string UnityVersion {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("SupportedLicenseVersion")]
        public string SupportedLicenseVersion {
            get;
            set;
        }
    }
}
#pragma warning restore 1591
