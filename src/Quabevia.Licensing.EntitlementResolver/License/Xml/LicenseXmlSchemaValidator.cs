/*
 * Validates license XML. The constructor registers the built-in entitlements and XML signature
 * schemas, and TryValidateModel checks that the document has a single License element containing
 * entitlement groups or a non-empty Revocations element.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;
using XmlSchemaValidator = Quabevia.Licensing.EntitlementResolver.Xml.XmlSchemaValidator;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml;

public class LicenseXmlSchemaValidator : XmlSchemaValidator
{
    public LicenseXmlSchemaValidator(X509Certificate2 trustedCertificate) : base(trustedCertificate)
    {
        AddSchema(Schema.SchemaUtility.BuiltInEntitlementsSchema);
        AddSchema(Schema.SchemaUtility.BuiltInXmlDsigSchema);
    }

    protected override string SignedTagName => "License";

    protected override bool TryValidateModel(XmlDocument xmlDoc, out string errorMessage)
    {
        XmlElement root;
        // Single throws InvalidOperationException when there is no License element or more than
        // one, and this is reported as a failed validation.
        try
        {
            root = xmlDoc.GetElementsByTagName("License").Cast<XmlElement>().Single();
        }
        catch (InvalidOperationException e)
        {
            errorMessage = "An error occurred while parsing the License tag: " + e.Message;
            return false;
        }

        var hasRevocations = false;
        var hasEntitlementGroups = false;
        foreach (XmlNode child in root.ChildNodes)
        {
            // The loop ends as soon as an EntitlementGroups or Revocations child has been found.
            if (hasRevocations || hasEntitlementGroups)
                break;
            if (child.Name == "EntitlementGroups")
                hasEntitlementGroups = true;
            if (child.Name == "Revocations")
            {
                hasRevocations = true;
                // An empty Revocations element throws an XmlSchemaValidationException instead of
                // returning false with a message.
                if (child.ChildNodes.Count <= 0)
                {
                    throw new XmlSchemaValidationException("The element 'Revocations' has incomplete content. List of possible elements expected: 'Revoke'.");
                }
            }
        }

        // A License element with neither child kind fails with an error message.
        if (!hasRevocations && !hasEntitlementGroups)
        {
            errorMessage = "License must contain at least one EntitlementGroup or one Revocation.";
            return false;
        }
        errorMessage = null;
        return true;
    }
}
