/*
 * License kinds with fixed values zero to two, as UpdateLicenseRequest lists them.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public enum LicenseTypes
    {
        Floating = 0,
        GenesisEntitlement = 1,
        ULF = 2
    };
}
