namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema
{
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Xml;
    using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;


    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("EntitlementGroup", Namespace="")]
    public class EntitlementGroup
    {
        [RequiredAttribute()]
        [XmlElementAttribute("Context")]
        public Context Context {
            get;
            set;
        }

        [XmlArrayAttribute("Entitlements")]
        [XmlArrayItemAttribute("Entitlement")]
        public Collection<Entitlement> Entitlements {
            get {
                return this._entitlements;
            }
            private set {
                this._entitlements = value;
            }
        }

        public EntitlementGroup() {
            this._entitlements = new Collection<Entitlement>();
        }

        [RequiredAttribute()]
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }

        [XmlAttributeAttribute("Product")]
        public string Product {
            get;
            set;
        }

        [XmlAttributeAttribute("ProductType")]
        public string ProductType {
            get;
            set;
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> LastActivationDate {
            get;
            set;
        }

        [XmlAttributeAttribute("LastActivationDate", DataType="dateTime")]
        public System.DateTime LastActivationDateValue {
            get {
                return this.LastActivationDate.GetValueOrDefault();
            }
            set {
                this.LastActivationDate = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool LastActivationDateValueSpecified {
            get {
                return this.LastActivationDate.HasValue;
            }
            set {
                if (!value) {
                    this.LastActivationDate = null;
                }
            }
        }

        [XmlIgnoreAttribute()]
        private Collection<Entitlement> _entitlements;
    }

    /// <summary>
    /// The context an entitlement group is bound to: the identifiers that must match and the
    /// validity dates (a missing date is open-ended).
    /// </summary>
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("Context", Namespace="")]
    public class Context
    {
        [XmlArrayAttribute("Identifiers")]
        [XmlArrayItemAttribute("Identifier")]
        public Collection<Identifier> Identifiers {
            get {
                return this._identifiers;
            }
            private set {
                this._identifiers = value;
            }
        }

        public Context() {
            this._identifiers = new Collection<Identifier>();
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> StartDate {
            get;
            set;
        }

        [XmlAttributeAttribute("StartDate", DataType="dateTime")]
        public System.DateTime StartDateValue {
            get {
                return this.StartDate.GetValueOrDefault();
            }
            set {
                this.StartDate = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool StartDateValueSpecified {
            get {
                return this.StartDate.HasValue;
            }
            set {
                if (!value) {
                    this.StartDate = null;
                }
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> EndDate {
            get;
            set;
        }

        [XmlAttributeAttribute("EndDate", DataType="dateTime")]
        public System.DateTime EndDateValue {
            get {
                return this.EndDate.GetValueOrDefault();
            }
            set {
                this.EndDate = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool EndDateValueSpecified {
            get {
                return this.EndDate.HasValue;
            }
            set {
                if (!value) {
                    this.EndDate = null;
                }
            }
        }

        [XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> UpdateDate {
            get;
            set;
        }

        [XmlAttributeAttribute("UpdateDate", DataType="dateTime")]
        public System.DateTime UpdateDateValue {
            get {
                return this.UpdateDate.GetValueOrDefault();
            }
            set {
                this.UpdateDate = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool UpdateDateValueSpecified {
            get {
                return this.UpdateDate.HasValue;
            }
            set {
                if (!value) {
                    this.UpdateDate = null;
                }
            }
        }

        [XmlIgnoreAttribute()]
        private Collection<Identifier> _identifiers;
    }

    /// <summary>
    /// One entitlement of a group. Count is kept as text (a missing or non-numeric count means 1,
    /// see ResolverExtensions.ToEntitlement); Any holds optional custom data.
    /// </summary>
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("Entitlement", Namespace="")]
    public class Entitlement
    {
        [XmlAnyElementAttribute()]
        public XmlElement Any {
            get;
            set;
        }

        [RequiredAttribute()]
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }

        [XmlAttributeAttribute("Count")]
        public string Count {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType("Revoke", Namespace="")]
    public class Revoke
    {
        [RequiredAttribute()]
        [XmlAttributeAttribute("Id")]
        public string Id {
            get;
            set;
        }

        [XmlAttributeAttribute("Reason")]
        public string Reason {
            get;
            set;
        }
    }
}
