namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema
{
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [Serializable()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("License", Namespace="")]
    public class License
    {
        [XmlArrayAttribute("AllowedProjects")]
        [XmlArrayItemAttribute("AllowedProject")]
        public Collection<string> AllowedProjects {
            get {
                return this._allowedProjects;
            }
            private set {
                this._allowedProjects = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool AllowedProjectsSpecified {
            get {
                return this.AllowedProjects.Count != 0;
            }
        }
        
        public License() {
            this._allowedProjects = new Collection<string>();
            this._whiteListFeatures = new Collection<string>();
            this._entitlementGroups = new Collection<EntitlementGroup>();
            this._revocations = new Collection<Revoke>();
        }
        
        [XmlArrayAttribute("WhiteListFeatures")]
        [XmlArrayItemAttribute("WhiteListFeature")]
        public Collection<string> WhiteListFeatures {
            get {
                return this._whiteListFeatures;
            }
            private set {
                this._whiteListFeatures = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool WhiteListFeaturesSpecified {
            get {
                return this.WhiteListFeatures.Count != 0;
            }
        }
        
        [XmlArrayAttribute("EntitlementGroups")]
        [XmlArrayItemAttribute("EntitlementGroup")]
        public Collection<EntitlementGroup> EntitlementGroups {
            get {
                return this._entitlementGroups;
            }
            private set {
                this._entitlementGroups = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool EntitlementGroupsSpecified {
            get {
                return this.EntitlementGroups.Count != 0;
            }
        }
        
        [XmlArrayAttribute("Revocations")]
        [XmlArrayItemAttribute("Revoke")]
        public Collection<Revoke> Revocations {
            get {
                return this._revocations;
            }
            private set {
                this._revocations = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool RevocationsSpecified {
            get {
                return this.Revocations.Count != 0;
            }
        }
        
        [XmlElementAttribute("LeaseToken")]
        public string LeaseToken {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlAttributeAttribute("Version")]
        public string Version {
            get;
            set;
        }
        
        [DefaultValueAttribute(LicenseType.Assigned)]
        [XmlAttributeAttribute("LicenseType")]
        public LicenseType LicenseType {
            get {
                return this._licenseType;
            }
            set {
                this._licenseType = value;
            }
        }
        
        [XmlAttributeAttribute("IssueDate", DataType="dateTime")]
        public System.DateTime IssueDate {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        public bool IssueDateSpecified { get; set; }

        [XmlIgnoreAttribute()]
        private Collection<string> _allowedProjects;

        [XmlIgnoreAttribute()]
        private Collection<string> _whiteListFeatures;
        
        [XmlIgnoreAttribute()]
        private Collection<EntitlementGroup> _entitlementGroups;
        
        [XmlIgnoreAttribute()]
        private Collection<Revoke> _revocations;
        
        [XmlIgnoreAttribute()]
        private LicenseType _licenseType;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("LicenseAllowedProjects", Namespace="", AnonymousType=true)]
    public class LicenseAllowedProjects
    {
        [RequiredAttribute()]
        [XmlElementAttribute("AllowedProject")]
        public Collection<string> AllowedProject {
            get {
                return this._allowedProject;
            }
            private set {
                this._allowedProject = value;
            }
        }
        
        public LicenseAllowedProjects() {
            this._allowedProject = new Collection<string>();
        }

        [XmlIgnoreAttribute()]
        private Collection<string> _allowedProject;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("LicenseWhiteListFeatures", Namespace="", AnonymousType=true)]
    public class LicenseWhiteListFeatures
    {
        [RequiredAttribute()]
        [XmlElementAttribute("WhiteListFeature")]
        public Collection<string> WhiteListFeature {
            get {
                return this._whiteListFeature;
            }
            private set {
                this._whiteListFeature = value;
            }
        }
        
        public LicenseWhiteListFeatures() {
            this._whiteListFeature = new Collection<string>();
        }

        [XmlIgnoreAttribute()]
        private Collection<string> _whiteListFeature;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("LicenseEntitlementGroups", Namespace="", AnonymousType=true)]
    public class LicenseEntitlementGroups
    {
        [RequiredAttribute()]
        [XmlElementAttribute("EntitlementGroup")]
        public Collection<EntitlementGroup> EntitlementGroup {
            get {
                return this._entitlementGroup;
            }
            private set {
                this._entitlementGroup = value;
            }
        }
        
        public LicenseEntitlementGroups() {
            this._entitlementGroup = new Collection<EntitlementGroup>();
        }

        [XmlIgnoreAttribute()]
        private Collection<EntitlementGroup> _entitlementGroup;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("LicenseRevocations", Namespace="", AnonymousType=true)]
    public class LicenseRevocations
    {
        [RequiredAttribute()]
        [XmlElementAttribute("Revoke")]
        public Collection<Revoke> Revoke {
            get {
                return this._revoke;
            }
            private set {
                this._revoke = value;
            }
        }
        
        public LicenseRevocations() {
            this._revoke = new Collection<Revoke>();
        }

        [XmlIgnoreAttribute()]
        private Collection<Revoke> _revoke;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlInclude(typeof(SigningDelegation))]
    [XmlType("ServerRegistrationRequest", Namespace="")]
    public class ServerRegistrationRequest
    {
        [RequiredAttribute()]
        [XmlElementAttribute("ServerId")]
        public string ServerId {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("Context")]
        public ContextWithoutDates Context {
            get;
            set;
        }
        
        [RequiredAttribute()]
        [XmlElementAttribute("DelegatedKey")]
        public string DelegatedKey {
            get;
            set;
        }
        
        [XmlElementAttribute("ServerVersion")]
        public string ServerVersion {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("root", Namespace="")]
    [XmlType("root", Namespace="", AnonymousType=true)]
    public class Root
    {
        [RequiredAttribute()]
        [XmlElementAttribute("License")]
        public License License {
            get;
            set;
        }
        
        [XmlElementAttribute("SigningDelegation")]
        public SigningDelegation SigningDelegation {
            get;
            set;
        }
        
        [XmlElementAttribute("Signature", Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public Collection<SignatureType> Signature {
            get {
                return this._signature;
            }
            private set {
                this._signature = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool SignatureSpecified {
            get {
                return this.Signature.Count != 0;
            }
        }
        
        public Root() {
            this._signature = new Collection<SignatureType>();
        }

        [XmlIgnoreAttribute()]
        private Collection<SignatureType> _signature;
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute("LicenseSigningDelegation", Namespace="")]
    [XmlType("LicenseSigningDelegation", Namespace="", AnonymousType=true)]
    public class LicenseSigningDelegation
    {
        [RequiredAttribute()]
        [XmlElementAttribute("SigningDelegation")]
        public SigningDelegation SigningDelegation {
            get;
            set;
        }
        
        [XmlElementAttribute("Signature", Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature {
            get;
            set;
        }
    }
}
