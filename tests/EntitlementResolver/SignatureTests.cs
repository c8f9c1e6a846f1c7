using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Quabevia.Licensing.EntitlementResolver.Xml;
using Quabevia.Licensing.EntitlementResolver;
using Xunit;
using LicenseXml = Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using PackageXml = Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;

namespace Quabevia.Licensing.Tests.EntitlementResolver;

/// <summary>
/// Signed files are refused: the vendor's certificates are not in the tree, so every file here is
/// signed with the test's own key, and the reader is given either no certificate or a public-only
/// certificate that never signed anything.
/// </summary>
public class SignatureTests
{
    private static readonly X509Certificate2 k_OwnKey = NewCertificate("test signer");
    private static readonly X509Certificate2 k_Stranger = X509CertificateLoader.LoadCertificate(NewCertificate("stranger").RawData);

    internal static X509Certificate2 NewCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest($"CN={name}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    internal static LicenseXml.License NewLicense()
    {
        var license = new LicenseXml.License { Id = "Terms", Version = "1" };
        var group = new LicenseXml.EntitlementGroup { Id = "group", Context = new LicenseXml.Context() };
        group.Entitlements.Add(new LicenseXml.Entitlement { Id = EditorEntitlements.UseEditor });
        license.EntitlementGroups.Add(group);
        return license;
    }

    internal static LicenseXml.SigningDelegation NewDelegation() => new()
    {
        Id = "Delegation", ServerId = "server", DelegatedKey = "key", OrganizationId = "org",
        Context = new ContextWithoutDates(),
        DelegationStart = DateTime.UtcNow.AddDays(-1), DelegationEnd = DateTime.UtcNow.AddDays(1)
    };

    internal static PackageXml.PackageAccessControlList NewPacl()
    {
        var pacl = new PackageXml.PackageAccessControlList { Id = "Terms", Version = "1.0", Revision = 3 };
        pacl.LicensedPackages.Add(new PackageXml.Package { Id = "Com.Example.Package" });
        return pacl;
    }

    internal static UlfLicenseXml NewUlf()
    {
        var ulf = new UlfLicenseXml { License = new Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema.License { Id = "Terms", MachineID = new StringValue { Value = "machine" } } };
        ulf.License.MachineBindings.Add(new Binding { Key = 1, Value = "cpu" });
        return ulf;
    }

    private static byte[] Write(string format, X509Certificate2 signer)
    {
        using var stream = new MemoryStream();
        switch (format)
        {
            case "license": NewLicense().WriteToStream(signer, stream); break;
            case "pacl": NewPacl().WriteToStream(signer, stream); break;
            case "delegation": NewDelegation().WriteToStream(signer, stream); break;
            case "ulf":
                var document = NewUlf().ToXmlDocument();
                document.SignXml(signer, "Terms");
                document.Save(stream);
                break;
        }
        return stream.ToArray();
    }

    private static void Read(string format, byte[] file, X509Certificate2 trusted)
    {
        switch (format)
        {
            case "license":
                _ = new QuabeviaLicense(new MemoryStream(file), trusted, allowDelegation: true);
                break;
            case "pacl":
                new PackagesXmlReader(new PackagesXmlSchemaValidator(trusted)).Read(new MemoryStream(file));
                break;
            case "delegation":
                new SigningDelegationXmlReader(new SigningDelegationXmlSchemaValidator(trusted)).ReadSigningDelegation(new MemoryStream(file));
                break;
            case "ulf":
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ulf");
                File.WriteAllBytes(path, file);
                try { UlfLicense.Parse(path, trusted); }
                finally { File.Delete(path); }
                break;
        }
    }

    private static byte[] Edit(byte[] file, Action<XmlDocument> edit)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        document.Load(new MemoryStream(file));
        edit(document);
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }

    private static byte[] Unsigned(byte[] file) => Edit(file, d =>
    {
        foreach (var signature in d.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#").Cast<XmlNode>().ToList())
            signature.ParentNode.RemoveChild(signature);
    });

    // The signed element is renamed, so the signature no longer refers to it.
    private static byte[] Tampered(byte[] file, string format) => Edit(file, d =>
    {
        var (tag, attribute) = format switch { "ulf" => ("License", "id"), "delegation" => ("SigningDelegation", "Id"), "pacl" => ("PackageAccessControlList", "Id"), _ => ("License", "Id") };
        ((XmlElement)d.GetElementsByTagName(tag)[0]).SetAttribute(attribute, "Forged");
    });

    [Theory]
    [InlineData("license", "unsigned", typeof(InvalidOperationException), "Missing Signature node")]
    [InlineData("ulf", "unsigned", typeof(InvalidOperationException), "Missing Signature node")]
    [InlineData("pacl", "unsigned", typeof(InvalidOperationException), "Missing Signature node")]
    [InlineData("delegation", "unsigned", typeof(InvalidDataException), "Found delegation but no associated signature")]
    [InlineData("license", "own key", typeof(InvalidDataException), "The digital signature is invalid.")]
    [InlineData("ulf", "own key", typeof(InvalidDataException), "The digital signature is invalid.")]
    [InlineData("pacl", "own key", typeof(InvalidDataException), "The digital signature is invalid.")]
    [InlineData("delegation", "own key", typeof(InvalidDataException), "Found delegation with invalid signature")]
    [InlineData("license", "tampered", typeof(InvalidDataException), "Signature element not found in XML document")]
    [InlineData("ulf", "tampered", typeof(InvalidDataException), "Signature element not found in XML document")]
    [InlineData("pacl", "tampered", typeof(InvalidDataException), "Signature element not found in XML document")]
    [InlineData("delegation", "tampered", typeof(InvalidDataException), "Found delegation but no associated signature")]
    [InlineData("license", "no certificate", typeof(ArgumentNullException), "certificate")]
    [InlineData("ulf", "no certificate", typeof(InvalidOperationException), "Missing signing certificate")]
    [InlineData("pacl", "no certificate", typeof(InvalidOperationException), "Missing signing certificate")]
    [InlineData("delegation", "no certificate", typeof(InvalidOperationException), "Missing signing certificate")]
    public void SignedFilesAreRefused(string format, string variant, Type error, string message)
    {
        var signed = Write(format, k_OwnKey);
        var file = variant switch { "unsigned" => Unsigned(signed), "tampered" => Tampered(signed, format), _ => signed };
        var trusted = variant == "no certificate" ? null : k_Stranger;

        var exception = Assert.Throws(error, () => Read(format, file, trusted));

        Assert.Contains(message, exception.Message);
    }

    [Fact]
    public void DelegationSignedByOwnKeyIsRefused()
    {
        // A licence signed by the test's key, carrying that key and a delegation to it that the
        // same key signed: the delegation is checked against the trusted certificate first.
        var delegation = NewDelegation();
        delegation.DelegatedKey = k_OwnKey.GetPublicKeyBase64();
        var delegationDocument = new XmlDocument();
        delegationDocument.Load(new MemoryStream(WriteDelegation(delegation)));
        var delegationElement = (XmlElement)delegationDocument.GetElementsByTagName("SigningDelegation")[0];
        var delegationSignature = delegationDocument.GetSignatureByReferenceId(delegation.Id);
        using var stream = new MemoryStream();
        NewLicense().WriteToStreamWithDelegation(k_OwnKey, delegationElement, delegationSignature, stream);

        var exception = Assert.Throws<InvalidDataException>(() => Read("license", stream.ToArray(), k_Stranger));

        Assert.Equal("An error occurred while parsing the license signing delegation: Found delegation with invalid signature", exception.Message);
    }

    private static byte[] WriteDelegation(LicenseXml.SigningDelegation delegation)
    {
        using var stream = new MemoryStream();
        delegation.WriteToStream(k_OwnKey, stream);
        return stream.ToArray();
    }
}
