namespace Quabevia.Licensing.Infrastructure
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTimeMilliseconds(this DateTime dateTime) =>
            new DateTimeOffset(AsUtc(dateTime)).ToUnixTimeMilliseconds();

        /// <summary>
        /// The date in this machine's time zone, for printing; a date of unspecified kind is taken as UTC.
        /// </summary>
        public static string ToDisplayLocal(this DateTime dateTime) =>
            AsUtc(dateTime).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

        private static DateTime AsUtc(DateTime dateTime) =>
            dateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) : dateTime.ToUniversalTime();
    }
}
