/*
 * Validates package access control list XML. The base validator is given a trusted certificate,
 * and this class registers the package and XML signature schemas with it. TryValidateModel adds a
 * structural check: the document must hold exactly one PackageAccessControlList element, and that
 * element must contain exactly one LicensedPackages element.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;

namespace Quabevia.Licensing.EntitlementResolver.Package.Xml
{
    public class PackagesXmlSchemaValidator : XmlSchemaValidator
    {
        public PackagesXmlSchemaValidator(X509Certificate2 trustedCertificate) : base(trustedCertificate)
        {
            AddSchema(SchemaUtility.BuiltInPackageAccessControlListSchema);
            AddSchema(SchemaUtility.BuiltInXmlDsigSchema);
        }

        /// <summary>
        /// A null store passes a null certificate on to the other constructor through the
        /// null-conditional access.
        /// </summary>
        public PackagesXmlSchemaValidator(ILicensePublicKeyCertificateStore certStore) : this(certStore?.QuabeviaPublicCertificate)
        {
        }

        protected override string SignedTagName => "PackageAccessControlList";

        protected override bool TryValidateModel(XmlDocument xmlDoc, out string errorMessage)
        {
            var packageAccessControlListElements = xmlDoc.GetElementsByTagName("PackageAccessControlList").Cast<XmlElement>().ToList();
            // Zero or several matches fail, with the count in the message; two elements give
            // "Expected 1 PackageAccessControlList tag in xml but found 2".
            if (packageAccessControlListElements.Count != 1)
            {
                errorMessage = string.Format("Expected 1 {0} tag in xml but found {1}", "PackageAccessControlList", packageAccessControlListElements.Count);
                return false;
            }

            // GetElementsByTagName searches all descendants, not only direct children, so a
            // LicensedPackages element nested deeper also counts toward the total of exactly one.
            var licensedPackagesElements = packageAccessControlListElements.Single().GetElementsByTagName("LicensedPackages").Cast<XmlElement>().ToList();
            if (licensedPackagesElements.Count != 1)
            {
                errorMessage = string.Format("Expected 1 {0} tag inside {1} but found {2}", "LicensedPackages", "PackageAccessControlList", licensedPackagesElements.Count);
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}
