/*
 * Attaches display text to an enum member, which EnumExtensions.GetDescription returns in place of
 * the member's name.
 */
namespace Quabevia.Licensing.Infrastructure.Enums
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
