/*
 * Lease kinds; Floating is 0, so it is the default value.
 */
namespace Quabevia.Licensing.Server.Shared
{
    public enum LeaseType
    {
        Floating,
        Borrow
    }
}
