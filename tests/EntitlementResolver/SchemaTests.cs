/*
 * Each case builds valid documents through the SignatureTests helpers, removes one required field
 * or empties one list, and expects that document's validator to throw. Schema breaks give
 * XmlSchemaValidationException, while an empty entitlement group list gives InvalidDataException.
 * The second test fills in the optional ULF fields and expects the document to pass.
 */
using System.Xml;
using System.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using System.Security.Cryptography.X509Certificates;
using Xunit;
using LicenseXml = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using PackageXml = Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.Tests.EntitlementResolver;

/// <summary>
/// Each document is checked against its embedded schema (and its model checks) before it is
/// written or read, so a document that breaks them is refused.
/// </summary>
public class SchemaTests
{
    [Theory]
    [InlineData("license without Version", typeof(XmlSchemaValidationException))]
    [InlineData("license with an empty entitlement group list", typeof(InvalidDataException))]
    [InlineData("pacl without Version", typeof(XmlSchemaValidationException))]
    [InlineData("delegation without OrganizationId", typeof(XmlSchemaValidationException))]
    [InlineData("ulf without MachineID", typeof(XmlSchemaValidationException))]
    public void DocumentsBreakingTheirSchemaAreRefused(string document, Type error)
    {
        // Fresh documents are built on every run, so a mutation in one case cannot leak into
        // another.
        var license = SignatureTests.NewLicense();
        var pacl = SignatureTests.NewPacl();
        var delegation = SignatureTests.NewDelegation();
        var ulf = SignatureTests.NewUlf();
        // Each arm returns a lambda, so the exception is raised inside Assert.Throws. The default
        // arm handles "ulf without MachineID".
        Action validate = document switch
        {
            "license without Version" => () => { license.Version = null; new LicenseXmlSchemaValidator(null).ValidateSchema(SignatureTests.Serialize(new LicenseXml.Root { License = license })); },
            "license with an empty entitlement group list" => () => { license.EntitlementGroups.Clear(); new LicenseXmlSchemaValidator(null).ValidateSchema(SignatureTests.Serialize(new LicenseXml.Root { License = license })); },
            "pacl without Version" => () => { pacl.Version = null; new PackagesXmlSchemaValidator((X509Certificate2)null).ValidateSchema(SignatureTests.Serialize(new PackageXml.Root { PackageAccessControlList = pacl })); },
            "delegation without OrganizationId" => () => { delegation.OrganizationId = null; new SigningDelegationXmlSchemaValidator(null).ValidateSchema(SignatureTests.Serialize(new LicenseXml.LicenseSigningDelegation { SigningDelegation = delegation })); },
            _ => () => { ulf.License.MachineID = null; new UlfLicenseXmlSchemaValidator(null).ValidateSchema(ulf.ToXmlDocument()); },
        };

        Assert.Throws(error, validate);
    }

    [Fact]
    public void ActivationRequestMatchesTheUlfSchema()
    {
        var ulf = SignatureTests.NewUlf();
        ulf.TimeStamp = new StringValue { Value = "stamp" };
        ulf.SystemInfo = new SystemInfo { ComputerName = "host", SupportedLicenseVersion = "6.x" };
        // Without ValueSpecified set to true, the serializer would leave the value out.
        ulf.License.Features.Add(new IntValue { Value = 3, ValueSpecified = true });

        // ToXmlDocument writes SystemInfo before TimeStamp, unlike the serializer; both are valid.
        new UlfLicenseXmlSchemaValidator(null).ValidateSchema(ulf.ToXmlDocument());
    }
}
