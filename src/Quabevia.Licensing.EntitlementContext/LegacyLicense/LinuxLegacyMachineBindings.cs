/*
 * Linux bindings use the device unique identifier for both bindings 1 and 2 and supply null for
 * bindings 4 and 5.
 */
namespace Quabevia.Licensing.EntitlementContext.LegacyLicense
{
    using SystemInfo = Quabevia.Licensing.Platform.SystemInfo;

    public class LinuxLegacyMachineBindings : ILegacyMachineBindings
    {
        public string MachineBinding1 => SystemInfo.LinuxSystemInformation.DeviceUniqueIdentifier;
        public string MachineBinding2 => SystemInfo.LinuxSystemInformation.DeviceUniqueIdentifier;
        public string MachineBinding4 => null;
        public string MachineBinding5 => null;
    }
}
