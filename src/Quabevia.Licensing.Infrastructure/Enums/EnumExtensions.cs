using System.Reflection;

namespace Quabevia.Licensing.Infrastructure.Enums
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's <see cref="EnumDescriptionAttribute"/>, else the member's name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<EnumDescriptionAttribute>()?.Description ?? name;
        }
    }
}
