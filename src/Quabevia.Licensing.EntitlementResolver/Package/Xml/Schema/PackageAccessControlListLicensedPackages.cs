namespace Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("PackageAccessControlListLicensedPackages", Namespace="", AnonymousType=true)]
    public class PackageAccessControlListLicensedPackages {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Package> _package;

        public PackageAccessControlListLicensedPackages() {
            this._package = new System.Collections.ObjectModel.Collection<Package>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Package")]
        public System.Collections.ObjectModel.Collection<Package> Package {
            get {
                return this._package;
            }
            private set {
                this._package = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PackageSpecified {
            get {
                return (this.Package.Count != 0);
            }
        }
    }
}
