namespace Quabevia.Licensing.Genesis.Models
{
    public static class SeatManagementStatusCode
    {
        /// <summary>
        ///   <para>Status code for when seat management is successful</para>
        /// </summary>
        public const int SeatManagementSuccess = 200;

        /// <summary>
        ///   <para>Status code for when the seat was not found in genesis db</para>
        /// </summary>
        public const int SeatNotFound = 404;

        /// <summary>
        ///   <para>Status code for when the seat is already in the state that was asked for</para>
        /// </summary>
        public const int SeatNotModified = 304;

        /// <summary>
        ///   <para>Status code for when processing the license failed due to HTTP status conflict</para>
        /// </summary>
        public const int SeatLimitReached = 409;
    }

    /// <summary>
    /// These are plain HTTP codes, unlike the scaled UpdateLicenseStatusCode values.
    /// </summary>
    public class SeatManagementResult
    {
        public string SeatId { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Covers 200 to 299 inclusive, so 304 SeatNotModified counts as not successful.
        /// </summary>
        public bool IsSuccessStatusCode => 200 <= StatusCode && StatusCode <= 299;
    }
}
