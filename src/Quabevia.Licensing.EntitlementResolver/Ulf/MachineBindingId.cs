namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    /// <summary>
    /// Keys of the ULF MachineBindings entries; UlfLicense.MachineBinding1/2/4/5 read these keys
    /// directly, so the values must stay 1, 2, 4 and 5.
    /// </summary>
    public enum MachineBindingId
    {
        CpuId = 1,
        CpuBoard = 2,
        MacAddress = 4,
        HostId = 5
    }
}
