using System;

namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    /// <summary>
    /// Older names of the ULF machine binding keys. The values are the binding keys themselves
    /// (1, 2, 4, 5), not bit flags.
    /// </summary>
    public enum MachineBindingFlags
    {
        [Obsolete("Use MachineBindingId.CpuId")]
        Unity3dMachineSigCPU = 1,
        [Obsolete("Use MachineBindingId.CpuBoard")]
        Unity3dMachineSigMAC = 2,
        [Obsolete("Use MachineBindingId.MacAddress")]
        Unity3dMachineSigHDD = 4,
        [Obsolete("Use MachineBindingId.HostId")]
        Unity3dMachineSigDEV = 5
    }
}
