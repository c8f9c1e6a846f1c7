using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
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
/// Signed files are refused: the vendor's certificates are not in the tree and the certificate store
/// holds none, so each reader is given no certificate. No test makes or trusts a key: the files are
/// built as objects and written unsigned.
/// </summary>
public class SignatureTests
{
    /// <summary>
    /// One group holding one entitlement. SchemaTests shows that a license with no group is
    /// refused.
    /// </summary>
    internal static LicenseXml.License NewLicense()
    {
        var license = new LicenseXml.License { Id = "Terms", Version = "1" };
        var group = new LicenseXml.EntitlementGroup { Id = "group", Context = new LicenseXml.Context() };
        group.Entitlements.Add(new LicenseXml.Entitlement { Id = EditorEntitlements.UseEditor });
        license.EntitlementGroups.Add(group);
        return license;
    }

    /// <summary>
    /// The delegation window spans now, from a day before to a day after.
    /// </summary>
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

    /// <summary>
    /// One machine binding is set, because a ULF without bindings is refused when read.
    /// </summary>
    internal static UlfLicenseXml NewUlf()
    {
        var ulf = new UlfLicenseXml { License = new Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema.License { Id = "Terms", MachineID = new StringValue { Value = "machine" } } };
        ulf.License.MachineBindings.Add(new Binding { Key = 1, Value = "cpu" });
        return ulf;
    }

    /// <summary>The document as its writer serializes it, before signing.</summary>
    internal static XmlDocument Document(string format) => format switch
    {
        "license" => Serialize(new LicenseXml.Root { License = NewLicense() }),
        "pacl" => Serialize(new PackageXml.Root { PackageAccessControlList = NewPacl() }),
        "delegation" => Serialize(new LicenseXml.LicenseSigningDelegation { SigningDelegation = NewDelegation() }),
        _ => NewUlf().ToXmlDocument(),
    };

    /// <summary>
    /// Serializes to memory and loads the result back. The stream is rewound first so Load reads
    /// from the start.
    /// </summary>
    internal static XmlDocument Serialize(object root)
    {
        using var stream = new MemoryStream();
        new XmlSerializer(root.GetType()).Serialize(stream, root);
        stream.Position = 0;
        var document = new XmlDocument();
        document.Load(stream);
        return document;
    }

    /// <summary>
    /// The license reader refuses the null certificate as an argument. The other readers report the
    /// missing certificate.
    /// </summary>
    [Theory]
    [InlineData("license", typeof(ArgumentNullException), "certificate")]
    [InlineData("ulf", typeof(InvalidOperationException), "Missing signing certificate")]
    [InlineData("pacl", typeof(InvalidOperationException), "Missing signing certificate")]
    [InlineData("delegation", typeof(InvalidOperationException), "Missing signing certificate")]
    public void FilesAreRefusedWithoutTheVendorsCertificate(string format, Type error, string message)
    {
        // Saved and rewound, so each reader starts at the first byte.
        using var file = new MemoryStream();
        Document(format).Save(file);
        file.Position = 0;

        var exception = Assert.Throws(error, () =>
        {
            switch (format)
            {
                case "license":
                    _ = new QuabeviaLicense(file, null, allowDelegation: true);
                    break;
                case "pacl":
                    new PackagesXmlReader(new PackagesXmlSchemaValidator((X509Certificate2)null)).Read(file);
                    break;
                case "delegation":
                    new SigningDelegationXmlReader(new SigningDelegationXmlSchemaValidator(null)).ReadSigningDelegation(file);
                    break;
                default:
                    // Parse takes a path, so the ULF is written to a unique temp file. The file is
                    // deleted whether Parse throws or not.
                    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ulf");
                    File.WriteAllBytes(path, file.ToArray());
                    try { UlfLicense.Parse(path, null); }
                    finally { File.Delete(path); }
                    break;
            }
        });

        Assert.Contains(message, exception.Message);
    }
}
