using System.Xml;
using System.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Xunit;
using LicenseXml = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.Tests.EntitlementResolver;

/// <summary>
/// The writers sign and then validate against the embedded schemas, so a document that breaks
/// its schema is never written.
/// </summary>
public class SchemaTests
{
    private static readonly System.Security.Cryptography.X509Certificates.X509Certificate2 k_OwnKey = SignatureTests.NewCertificate("schema signer");

    [Theory]
    [InlineData("license without Version", typeof(XmlSchemaValidationException))]
    [InlineData("license with an empty entitlement group list", typeof(InvalidDataException))]
    [InlineData("pacl without Version", typeof(XmlSchemaValidationException))]
    [InlineData("delegation without OrganizationId", typeof(XmlSchemaValidationException))]
    [InlineData("ulf without MachineID", typeof(XmlSchemaValidationException))]
    public void DocumentsBreakingTheirSchemaAreRefused(string document, Type error)
    {
        using var stream = new MemoryStream();
        Action write = document switch
        {
            "license without Version" => () => { var l = SignatureTests.NewLicense(); l.Version = null; l.WriteToStream(k_OwnKey, stream); },
            "license with an empty entitlement group list" => () => { var l = SignatureTests.NewLicense(); l.EntitlementGroups.Clear(); l.WriteToStream(k_OwnKey, stream); },
            "pacl without Version" => () => { var p = SignatureTests.NewPacl(); p.Version = null; p.WriteToStream(k_OwnKey, stream); },
            "delegation without OrganizationId" => () => { var d = SignatureTests.NewDelegation(); d.OrganizationId = null; d.WriteToStream(k_OwnKey, stream); },
            _ => () => { var u = SignatureTests.NewUlf(); u.License.MachineID = null; new UlfLicenseXmlSchemaValidator(null).ValidateSchema(u.ToXmlDocument()); },
        };

        Assert.Throws(error, write);
        Assert.Equal(0, stream.Length);
    }

    [Fact]
    public void ActivationRequestMatchesTheUlfSchema()
    {
        var ulf = SignatureTests.NewUlf();
        ulf.TimeStamp = new StringValue { Value = "stamp" };
        ulf.SystemInfo = new SystemInfo { ComputerName = "host", SupportedLicenseVersion = "6.x" };
        ulf.License.Features.Add(new IntValue { Value = 3, ValueSpecified = true });

        // ToXmlDocument writes SystemInfo before TimeStamp, unlike the serializer; both are valid.
        new UlfLicenseXmlSchemaValidator(null).ValidateSchema(ulf.ToXmlDocument());
    }
}
