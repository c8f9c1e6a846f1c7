/*
 * macOS bindings come from OSX system information: the device identifier, the serial number, no
 * binding 4, and the MAC address.
 */
namespace Quabevia.Licensing.EntitlementContext.LegacyLicense
{
    using SystemInfo = Quabevia.Licensing.Platform.SystemInfo;

    public class OSXLegacyMachineBindings : ILegacyMachineBindings
    {
        public string MachineBinding1 => SystemInfo.OSXSystemInformation.DeviceUniqueIdentifier;

        public string MachineBinding2
        {
            get
            {
                var serialNumber = SystemInfo.OSXSystemInformation.DeviceSerialNumber;
                // An empty serial number is turned into null, so binding 2 is never an empty
                // string.
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    return serialNumber;
                }

                return null;
            }
        }

        public string MachineBinding4 => null;
        public string MachineBinding5 => SystemInfo.OSXSystemInformation.MacAddress;
    }
}
