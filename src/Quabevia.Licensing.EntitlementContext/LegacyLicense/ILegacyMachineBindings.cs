/*
 * Declares the four machine-binding strings, numbered 1, 2, 4 and 5, that each platform supplies.
 */
namespace Quabevia.Licensing.EntitlementContext.LegacyLicense
{
    public interface ILegacyMachineBindings
    {
        string MachineBinding1 { get; }
        string MachineBinding2 { get; }
        string MachineBinding4 { get; }
        string MachineBinding5 { get; }
    }
}
