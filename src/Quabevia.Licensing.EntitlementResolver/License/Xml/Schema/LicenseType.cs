#pragma warning disable 1591
namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.878.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("LicenseType", Namespace="")]
    public enum LicenseType {
        
        Assigned,
        
        Floating,
        
        Borrow,

        ULF,

        Account
    }
}
#pragma warning restore 1591
