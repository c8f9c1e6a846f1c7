/*
 * Lists feature names; Borrow, with value zero, is its only member.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public enum Feature
    {
        Borrow
    }
}
