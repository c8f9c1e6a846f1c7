/*
 * Runs the client as a separate process with its own Home folder and checks exit codes, printed
 * output and the files written under Home. The tests generate an activation request and an ALF,
 * and compare the machine data in both. They check that bad activation input exits with 12 and
 * writes no .alf. They check that downloading the package access control list from a StandIn, or
 * from a port with no StandIn, exits with 4 and saves no list. Showing the bundled list stops at
 * its signature check.
 */
using System.Net;
using System.Xml.Linq;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.EntitlementResolver.Package.Xml;
using Quabevia.Licensing.Stubs.RemoteServices;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

/// <summary>
/// The package access control list and activation-request jobs, run through the client's start.
/// </summary>
public class PackageAndActivationTests
{
    /// <summary>
    /// The user data folder the client uses inside its process Home; the ALF, the package lists and
    /// the log are read from here.
    /// </summary>
    static string UserDir(ClientProcess client) => Path.Combine(client.Home, ".local", "share", "Quabevia");

    [Fact]
    public async Task ActivationRequestAndAlfCarryThisMachinesInfoIdentifiersAndMachineId()
    {
        using var client = new ClientProcess();
        var folder = Path.Combine(client.Home, "requests");

        var request = await client.RunAsync("--generate-activation-request", "--activation-product-name", "Editor",
            "--activation-product-version", "6.1", "--activation-folder-path", folder);
        var alf = await client.RunAsync("--generate-alf-request");

        // The request's file name is fixed; only its folder comes from the command line.
        var requestPath = Path.Combine(folder, "licenseActivationFile.alf");
        Assert.Equal(0, request.ExitCode);
        Assert.Contains(requestPath, request.Output);
        var document = XDocument.Load(requestPath).Root!;
        var systemInfo = document.Element("SystemInfo")!;
        Assert.Equal("Editor", systemInfo.Element("ProductName")!.Value);
        Assert.Equal("6.1", systemInfo.Element("ProductVersion")!.Value);
        Assert.Equal(Environment.UserName, systemInfo.Element("UserName")!.Value);
        Assert.Equal(Environment.ProcessorCount.ToString(), systemInfo.Element("ProcessorCount")!.Value);
        // Identifiers are keyed by their Type attribute; ToDictionary throws if two share a type.
        var identifiers = document.Descendants("Identifier").ToDictionary(i => i.Attribute("Type")!.Value, i => i.Attribute("Id")!.Value);
        Assert.Equal(Environment.UserName, identifiers["EnvironmentUser"]);
        Assert.Equal(systemInfo.Element("OperatingSystem")!.Value, identifiers["OperatingSystem"]);
        var machineId = document.Element("License")!.Element("MachineID")!.Attribute("Value")!.Value;
        // The machine id must be valid, non-empty Base64; FromBase64String throws otherwise.
        Assert.NotEmpty(Convert.FromBase64String(machineId));

        var alfPath = Path.Combine(UserDir(client), "Quabevia_lic.alf");
        Assert.Equal(0, alf.ExitCode);
        Assert.Contains(alfPath, alf.Output);
        var license = XDocument.Load(alfPath).Root!.Element("License")!;
        // Both files come from the same machine, so the ALF's MachineID and its binding with key
        // "1" must equal the request's MachineID and Legacy.MachineBinding1 identifier.
        Assert.Equal(machineId, license.Element("MachineID")!.Attribute("Value")!.Value);
        Assert.Equal(identifiers["Legacy.MachineBinding1"],
            license.Descendants("Binding").Single(b => b.Attribute("Key")!.Value == "1").Attribute("Value")!.Value);
    }

    [Theory]
    [InlineData("name", "Product name can't be empty.")]
    [InlineData("version", "Product version can't be empty.")]
    [InlineData("folder", "The specified path is invalid")]
    [InlineData("alf", "Invalid file path, it must have file extension .alf")]
    public async Task ActivationRequestErrorsPrintTheCodesMessageAndExitWith12(string fault, string message)
    {
        using var client = new ClientProcess();
        // An ordinary file, so that a folder beneath it cannot be created.
        var aFile = Path.Combine(client.Home, "a-file");
        File.WriteAllText(aFile, "");
        // Each case leaves out or spoils one input: no product name, no product version, a folder
        // under a file, or an activation file path ending in .txt.
        string[] args = fault switch
        {
            "name" => ["--generate-activation-request", "--activation-product-version", "6.1"],
            "version" => ["--generate-activation-request", "--activation-product-name", "Editor"],
            "folder" => ["--generate-activation-request", "--activation-product-name", "Editor", "--activation-product-version", "6.1",
                "--activation-folder-path", Path.Combine(aFile, "sub")],
            _ => ["--generate-alf-request", "--activation-file-path", Path.Combine(client.Home, "request.txt")],
        };

        var outcome = await client.RunAsync(args);

        Assert.Equal(12, outcome.ExitCode);
        Assert.Contains(message, outcome.Output);
        // A failed run writes no .alf anywhere under Home.
        Assert.Empty(Directory.GetFiles(client.Home, "*.alf", SearchOption.AllDirectories));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task DownloadAclRefusesTheUnsignedListOrAMissingEndpointAndExitsWith4(bool standInRunning)
    {
        var port = Loopback.FreePort();
        var data = Directory.CreateTempSubdirectory("pacl-data-").FullName;
        Directory.CreateDirectory(Path.Combine(data, "pacl"));
        // The served list carries no signature, so a client that checks signatures must refuse it.
        File.WriteAllText(Path.Combine(data, "pacl", "production.xml"),
            "<root><PackageAccessControlList Id=\"Terms\" Version=\"1.0\"><LicensedPackages><Package Id=\"com.example.pkg\" /></LicensedPackages></PackageAccessControlList></root>");
        // With standInRunning false nothing listens on the chosen port, so the download finds no
        // endpoint.
        using var standIn = standInRunning ? StandIn.Start(data, port) : null;
        using var client = new ClientProcess(
            $"{{\"servicesConfigBaseUrl\": \"http://127.0.0.1:9/\", \"packageAccessControlListBaseUrl\": \"http://127.0.0.1:{port}/pacl\"}}");

        var outcome = await client.RunAsync("--packages-download-acl");

        Assert.Equal(4, outcome.ExitCode);
        Assert.Contains("An error occurred while downloading PACL file.", outcome.Output);
        // The refused list's package id must never reach the output.
        Assert.DoesNotContain("com.example.pkg", outcome.Output);
        var packages = Path.Combine(UserDir(client), "licenses", "packages");
        Assert.False(File.Exists(Path.Combine(packages, "packageAccessControlList.xml")));
        // The reply was received (its ETag stored) and then refused at the signature check.
        Assert.Equal(standInRunning, File.Exists(Path.Combine(packages, "packageAccessControlList.etag")));
        // The data folder is removed here; the StandIn and client are disposed by their using
        // declarations.
        Directory.Delete(data, true);
    }

    [Fact]
    public async Task ShowAclStopsAtTheBundledListsSignatureCheck()
    {
        using var client = new ClientProcess();

        var outcome = await client.RunAsync("--packages-show-acl");

        // ExitCode.UnknownError (1000) as the process sees it (modulo 256).
        Assert.Equal(1000 % 256, outcome.ExitCode);
        Assert.Contains("LicensedPackages in bundled package access control list:", outcome.Output);
        Assert.DoesNotContain("LicensedPackages in local package access control list:", outcome.Output);
        var log = File.ReadAllText(Path.Combine(UserDir(client), "logs", "Quabevia.Licensing.Client.log"));
        Assert.Contains("There is no bundled access control list with the current licensing client.", log);
        // The bundled list is there and is refused at the signature check, for want of a certificate.
        using var bundled = typeof(PackageService).Assembly.GetManifestResourceStream("Quabevia.Licensing.Client.bundledPackageAccessControlList.xml")!;
        // The reader is built directly over a new certificate store to reproduce the refusal the
        // log reports.
        var reader = new PackagesXmlReader(new PackagesXmlSchemaValidator(new LicensePublicKeyCertificateStore()));
        Assert.Contains("Missing signing certificate", Assert.Throws<InvalidOperationException>(() => reader.Read(bundled)).Message);
    }
}
