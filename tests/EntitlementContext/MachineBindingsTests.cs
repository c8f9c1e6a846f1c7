/*
 * Checks the machine-identifying context providers against the real host: legacy bindings built
 * from runtime info, system information, and how a failing binding getter is reported. Because the
 * values depend on the machine, the tests mostly compare two fresh instances with each other to
 * show that they stay the same.
 */
using System.Net;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementContext.LegacyLicense;
using Quabevia.Licensing.EntitlementContext.SystemInfo;
using Quabevia.Licensing.Platform;
using Xunit;

namespace Quabevia.Licensing.Tests.EntitlementContext;

public class MachineBindingsTests
{
    sealed class BrokenBindings : ILegacyMachineBindings
    {
        /// <summary>
        /// Reading binding 1 throws, which the constructor must wrap.
        /// </summary>
        public string MachineBinding1 => throw new IOException("no device");
        public string MachineBinding2 => null;
        public string MachineBinding4 => null;
        public string MachineBinding5 => null;
    }

    [Fact]
    public void LinuxBindingsComeFromTheDeviceIdentifierAndStayTheSame()
    {
        var first = LegacyMachineBindingsContextProvider.FromRuntimeInfo(new RuntimeInfo());
        var second = LegacyMachineBindingsContextProvider.FromRuntimeInfo(new RuntimeInfo());

        var id = first.GetValue(LegacyMachineBindingsContextProvider.LegacyBinding1);
        Assert.False(string.IsNullOrWhiteSpace(id));
        // Bindings 1 and 2 are expected to carry the same identifier, while binding 5 is expected
        // to be null.
        Assert.Equal(id, first.GetValue(LegacyMachineBindingsContextProvider.LegacyBinding2));
        Assert.Null(first.GetValue(LegacyMachineBindingsContextProvider.LegacyBinding5));
        // The comparison runs only when the file exists, so the test still passes on hosts that
        // lack it.
        if (File.Exists("/etc/machine-id"))
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), id);

        // Dump is expected to hold exactly two entries, and both instances must give the same
        // ones.
        Assert.Equal(2, first.Dump().Count);
        Assert.Equal(first.Dump(), second.Dump());
        Assert.Equal(first.GetMachineId(), second.GetMachineId());
    }

    [Fact]
    public void SystemInformationComesFromTheMachine()
    {
        var first = new SystemInformationContextProvider().Dump();
        var second = new SystemInformationContextProvider().Dump();

        Assert.Equal(8, first.Count);
        Assert.Equal(first, second);
        Assert.Equal(Environment.ProcessorCount.ToString(), first[SystemInformationContextProvider.ProcessorCountKey]);
        Assert.Equal(Dns.GetHostName(), first[SystemInformationContextProvider.DeviceNameKey]);
        Assert.True(int.Parse(first[SystemInformationContextProvider.PhysicalMemoryMBKey]) > 0);
    }

    [Fact]
    public void AFailingBindingBecomesAContextProviderException()
    {
        // The constructor reads the bindings at once, so the getter's IOException surfaces here as
        // the inner exception.
        var e = Assert.Throws<ContextProviderException>(() => new LegacyMachineBindingsContextProvider(new BrokenBindings()));
        Assert.IsType<IOException>(e.InnerException);
    }
}
