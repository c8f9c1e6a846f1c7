/*
 * Lays four licence files in a temp folder and joins a MutexWaitingQueue on one floating group's
 * lease token, standing for another process's lease. InactiveLicenseFileCleaner then runs over a
 * FakeResolverProvider holding the four groups. Only the floating file whose token no queue holds
 * is removed, and the resolver is updated once.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Platform;
using Xunit;

namespace Quabevia.Licensing.Tests.Client.LicenseState;

public class InactiveLicenseFileCleanerTests
{
    [Fact]
    public void OnlyFloatingLeaseFilesNoProcessTracksAreRemoved()
    {
        var dir = Directory.CreateTempSubdirectory("licenses-").FullName;
        string Lay(string name) { var path = Path.Combine(dir, name); File.WriteAllText(path, "<License/>"); return path; }
        var untracked = Lay("untracked.xml");
        var tracked = Lay("tracked.xml");
        var borrowed = Lay("borrowed.xml");
        var assigned = Lay("QuabeviaEntitlementLicense.xml");
        // GUID suffixes give every lease token its own name, so concurrent runs do not see each
        // other's queues.
        var trackedToken = "tracked-" + Guid.NewGuid().ToString("N");
        using var queue = new MutexWaitingQueue(trackedToken, null); // another process's lease
        // Joining the queue makes trackedToken count as in use, which keeps tracked.xml in place.
        queue.GetInQueue();
        var resolver = new FakeResolverProvider(
            Groups.Make("g1", LicenseType.Floating, untracked, "untracked-" + Guid.NewGuid().ToString("N")),
            Groups.Make("g2", LicenseType.Floating, tracked, trackedToken),
            Groups.Make("g3", LicenseType.Borrow, borrowed, "borrowed-" + Guid.NewGuid().ToString("N")),
            Groups.Make("g4", LicenseType.Assigned, assigned));

        new InactiveLicenseFileCleaner(NullLogger<InactiveLicenseFileCleaner>.Instance, resolver).RemoveInactiveLicenseFiles();

        // With ordinal ordering, uppercase "QuabeviaEntitlementLicense.xml" sorts before lowercase
        // "borrowed.xml". The borrowed and assigned files stay even though no queue holds their
        // tokens.
        Assert.Equal(["QuabeviaEntitlementLicense.xml", "borrowed.xml", "tracked.xml"], Directory.GetFiles(dir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        Assert.Equal(1, resolver.Updates);
        Directory.Delete(dir, true);
    }
}
