/*
 * Loads XML schemas embedded as manifest resources of this assembly and exposes each as a public
 * static field. Each Lazy is read by the field declared right after it, so all four schemas are
 * parsed when the class is first initialized. Any load error surfaces as a
 * TypeInitializationException.
 */
using System;
using System.Reflection;
using System.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml.Schema
{
    public static class SchemaUtility
    {
        private static XmlSchema LoadSchemaFromAssemblyResources(string name)
        {
            // The name must be the full manifest resource name, namespace path included, and the
            // stream is disposed once Read returns.
            using (var stream = Assembly.GetAssembly(typeof(SchemaUtility)).GetManifestResourceStream(name))
            {
                return XmlSchema.Read(stream, ThrowValidationExceptions);
            }
        }

        /// <summary>
        /// Throws on every event XmlSchema.Read reports, warnings included, so a flawed embedded
        /// schema stops loading.
        /// </summary>
        private static void ThrowValidationExceptions (object sender, ValidationEventArgs e) => throw e.Exception;

        /// <summary>
        /// Each Lazy must be declared before the public field that reads it, because static
        /// initializers run in order and a later declaration would still be null.
        /// </summary>
        private static readonly Lazy<XmlSchema> k_BuiltInEntitlementsSchema =
            new Lazy<XmlSchema>(() => LoadSchemaFromAssemblyResources("Quabevia.Licensing.EntitlementResolver.License.Xml.Schema.Entitlements.xsd"));
        public static readonly XmlSchema BuiltInEntitlementsSchema = k_BuiltInEntitlementsSchema.Value;

        private static readonly Lazy<XmlSchema> k_BuiltInUlfSchema =
            new Lazy<XmlSchema>(() => LoadSchemaFromAssemblyResources("Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema.ActivationLicenseFile.xsd"));
        public static readonly XmlSchema BuiltInUlfSchema = k_BuiltInUlfSchema.Value;

        private static readonly Lazy<XmlSchema> k_BuiltInPackageAccessControlListSchema =
            new Lazy<XmlSchema>(() => LoadSchemaFromAssemblyResources("Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema.PackageAccessControlList.xsd"));
        public static readonly XmlSchema BuiltInPackageAccessControlListSchema = k_BuiltInPackageAccessControlListSchema.Value;

        private static readonly Lazy<XmlSchema> k_BuiltInXmlDsigSchema =
            new Lazy<XmlSchema>(() => LoadSchemaFromAssemblyResources("Quabevia.Licensing.EntitlementResolver.License.Xml.Schema.xmldsig-core-schema.xsd"));
        public static readonly XmlSchema BuiltInXmlDsigSchema = k_BuiltInXmlDsigSchema.Value;
    }
}
