#pragma warning disable 1591
namespace Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema {
    using System.Xml.Serialization;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("root", AnonymousType=true, Namespace="")]
    [System.Xml.Serialization.XmlRootAttribute("root", Namespace="")]
    public class Root {
        
        [System.Xml.Serialization.XmlElementAttribute("TimeStamp")]
        public StringValue TimeStamp {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeStamp2")]
        public StringValue TimeStamp2 {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("SystemInfo")]
        public SystemInfo SystemInfo {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("License")]
        public License License {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Signature", Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("License", Namespace="")]
    public class License {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Binding> _machineBindings;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<IntValue> _features;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Entitlement> _entitlements;

        public License() {
            this._machineBindings = new System.Collections.ObjectModel.Collection<Binding>();
            this._features = new System.Collections.ObjectModel.Collection<IntValue>();
            this._entitlements = new System.Collections.ObjectModel.Collection<Entitlement>();
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("MachineBindings")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Binding")]
        public System.Collections.ObjectModel.Collection<Binding> MachineBindings {
            get {
                return this._machineBindings;
            }
            private set {
                this._machineBindings = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MachineBindingsSpecified {
            get {
                return this.MachineBindings.Count != 0;
            }
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("MachineID")]
        public StringValue MachineID {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Context")]
        public ContextWithoutDates Context {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UnityVersion")]
        public StringValue UnityVersion {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("SerialHash")]
        public StringValue SerialHash {
            get;
            set;
        }

        [System.Xml.Serialization.XmlArrayAttribute("Features")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Feature")]
        public System.Collections.ObjectModel.Collection<IntValue> Features {
            get {
                return this._features;
            }
            private set {
                this._features = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FeaturesSpecified {
            get {
                return this.Features.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DeveloperData")]
        public StringValue DeveloperData {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("SerialMasked")]
        public StringValue SerialMasked {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("StartDate")]
        public StringValue StartDate {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("StopDate")]
        public StringValue StopDate {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UpdateDate")]
        public StringValue UpdateDate {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InitialActivationDate")]
        public DateTimeValue InitialActivationDate {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("LicenseVersion")]
        public StringValue LicenseVersion {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ClientProvidedVersion")]
        public StringValue ClientProvidedVersion {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("AlwaysOnline")]
        public StringValue AlwaysOnline {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("FinalizeController")]
        public StringValue FinalizeController {
            get;
            set;
        }

        [System.Xml.Serialization.XmlArrayAttribute("Entitlements")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Entitlement")]
        public System.Collections.ObjectModel.Collection<Entitlement> Entitlements {
            get {
                return this._entitlements;
            }
            private set {
                this._entitlements = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EntitlementsSpecified {
            get {
                return this.Entitlements.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("NoHardwareCheck")]
        public BooleanValue NoHardwareCheck {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("LastActivationDate")]
        public DateTimeValue LastActivationDate {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("id")]
        public string Id {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("MachineBindings", Namespace="")]
    public class MachineBindings {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Binding> _binding;

        public MachineBindings() {
            this._binding = new System.Collections.ObjectModel.Collection<Binding>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Binding")]
        public System.Collections.ObjectModel.Collection<Binding> Binding {
            get {
                return this._binding;
            }
            private set {
                this._binding = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Binding", Namespace="")]
    public class Binding {
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Key")]
        public int Key {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public string Value {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("StringValue", Namespace="")]
    public class StringValue {
        
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public string Value {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContextWithoutDates", Namespace="")]
    public class ContextWithoutDates {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Identifier> _identifiers;

        public ContextWithoutDates() {
            this._identifiers = new System.Collections.ObjectModel.Collection<Identifier>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlArrayAttribute("Identifiers")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Identifier")]
        public System.Collections.ObjectModel.Collection<Identifier> Identifiers {
            get {
                return this._identifiers;
            }
            private set {
                this._identifiers = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContextWithoutDatesIdentifiers", AnonymousType=true, Namespace="")]
    public class ContextWithoutDatesIdentifiers {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Identifier> _identifier;

        public ContextWithoutDatesIdentifiers() {
            this._identifier = new System.Collections.ObjectModel.Collection<Identifier>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Identifier")]
        public System.Collections.ObjectModel.Collection<Identifier> Identifier {
            get {
                return this._identifier;
            }
            private set {
                this._identifier = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Identifier", Namespace="")]
    public class Identifier {
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Type")]
        public string Type {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Features", Namespace="")]
    public class Features {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<IntValue> _feature;

        public Features() {
            this._feature = new System.Collections.ObjectModel.Collection<IntValue>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Feature")]
        public System.Collections.ObjectModel.Collection<IntValue> Feature {
            get {
                return this._feature;
            }
            private set {
                this._feature = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("IntValue", Namespace="")]
    public class IntValue {
        
        private int valueField;

        private bool valueFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DateTimeValue", Namespace="")]
    public class DateTimeValue {
        
        [System.Xml.Serialization.XmlAttributeAttribute("Value", DataType="dateTime")]
        public System.DateTime Value {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("LicenseEntitlements", AnonymousType=true, Namespace="")]
    public class LicenseEntitlements {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<Entitlement> _entitlement;

        public LicenseEntitlements() {
            this._entitlement = new System.Collections.ObjectModel.Collection<Entitlement>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Entitlement")]
        public System.Collections.ObjectModel.Collection<Entitlement> Entitlement {
            get {
                return this._entitlement;
            }
            private set {
                this._entitlement = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Entitlement", Namespace="")]
    public class Entitlement {
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Ns")]
        public string Ns {
            get;
            set;
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Tag")]
        public string Tag {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Type")]
        public string Type {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("ValidTo", DataType="dateTime")]
        public System.DateTime ValidTo {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.732.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BooleanValue", Namespace="")]
    public class BooleanValue {
        
        private bool valueField;
        
        private bool valueFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public bool Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
            }
        }
    }
}
#pragma warning restore 1591
