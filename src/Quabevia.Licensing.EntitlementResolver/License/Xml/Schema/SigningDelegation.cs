using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;

using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.878.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlType("SigningDelegation", Namespace = "")]
    public class SigningDelegation : ServerRegistrationRequest, IContextBoundData
    {
        public string Identifier => Id;

        public IEnumerable<KeyValuePair<string,string>> RequiredContext =>
            Context.Identifiers.ToDictionary(
                x => x.Type,
                x => CommonUtils.FormatXmlUnEscape(x.Id));

        public DateTime? ValidFrom => DelegationStart;

        public DateTime? ValidTo => DelegationEnd;

        public DateTime? UpdateDate { get; }

        public string Path { get; }

        [Required]
        [System.Xml.Serialization.XmlElementAttribute()]
        public string OrganizationId { get; set; }

        [Required]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "dateTime")]
        public System.DateTime DelegationStart { get; set; }

        [Required]
        [System.Xml.Serialization.XmlElementAttribute(DataType = "dateTime")]
        public System.DateTime DelegationEnd { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "dateTime", IsNullable = true)]
        public System.DateTime? DelegationInitDate { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelegationInitDateSpecified { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public bool? AllowDelegationReInit { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowDelegationReInitSpecified { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? MaxLicenseServerProjectCount { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxLicenseServerProjectCountSpecified { get; set; }

        [Required]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
}
