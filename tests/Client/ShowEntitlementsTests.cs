using Quabevia.Licensing.Tests.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver;
using Xunit;

namespace Quabevia.Licensing.Tests.Client;

public class ShowEntitlementsTests
{
    /// <summary>
    /// The certificate store holds no vendor certificate, so a licence and a ULF are both refused:
    /// --showAllEntitlements lists each with the reason,
    /// --showEntitlements lists nothing, and a file of another type is skipped.
    /// </summary>
    [Fact]
    public async Task RefusedLicenceFilesAreListedOnlyWithTheirErrors()
    {
        using var client = new ClientProcess();
        var license = Path.Combine(client.Home, "a.xml");
        SignatureTests.Document("license").Save(license);
        var ulf = Path.Combine(client.Home, "b.ulf");
        SignatureTests.NewUlf().ToXmlDocument().Save(ulf);
        var other = Path.Combine(client.Home, "c.txt");
        File.WriteAllText(other, "not a licence");

        var all = await client.RunAsync("--showAllEntitlements", "--license", license, ulf, other);
        var valid = await client.RunAsync("--showEntitlements", "--license", license, ulf, other);

        Assert.Equal(0, all.ExitCode);
        foreach (var file in new[] { license, ulf })
        {
            Assert.Contains($"Path: {file}\nStatus: Invalid\n\tvalidation error: License file could not be loaded\n", all.Output.Replace("\r", ""));
        }
        Assert.DoesNotContain(other, all.Output);
        Assert.DoesNotContain(EditorEntitlements.UseEditor, all.Output);
        Assert.Equal(0, valid.ExitCode);
        Assert.Equal("No licenses were found.", valid.Output.Trim());
    }
}
