using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    /// <summary>
    /// Context is sent as a flat string-to-string map under "context".
    /// </summary>
    public class UpdateLicenseRequest
    {
        [JsonProperty(PropertyName = "context")]
        public Dictionary<string, string> Context { get; set; }
    }

    /// <summary>
    /// Service codes are an HTTP status times 1000 plus a detail, e.g. 404000 + 5 = 404005.
    /// Unknown, Success and the client's own 5000 sit outside that six-digit range, so they never
    /// collide with service codes.
    /// </summary>
    public struct UpdateLicenseStatusCode
    {
        /// <summary>
        ///   <para>Status code for when file retrieval fails for unknown reason</para>
        /// </summary>
        public const int Unknown = 0;

        /// <summary>
        ///   <para>Status code for when update license is successful</para>
        /// </summary>
        public const int Success = 200;

        /// <summary>
        ///   <para>Status code as returned by the Licensing Service when an unknown internal error occurred</para>
        /// </summary>
        public const int Unexpected = 500000 + 1;

        /// <summary>
        ///   <para>Status code as set by this client when an unhandled exception occurs</para>
        /// </summary>
        public const int LicensingClientUnexpected = 5000;

        /// <summary>
        ///   <para>Status code as returned by the Licensing Service when the machine context was not valid</para>
        /// </summary>
        public const int MachineContextIsNotRegistered = 404000 + 5;

        /// <summary>
        ///   <para>Status code as returned by the Licensing Service when the context sent with the license file is not valid</para>
        /// </summary>
        public const int InvalidContext = 400000 + 0;

        /// <summary>
        ///   <para>Status code as returned by the Licensing Service when no user token was passed in the request and there's no transaction in the submitted license file</para>
        /// </summary>
        public const int NoUserToken = 401000 + 0;
    }
}
