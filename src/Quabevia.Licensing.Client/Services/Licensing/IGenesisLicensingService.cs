using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.ProxyHelper;

namespace Quabevia.Licensing.Client.Services.Licensing
{
    /// <summary>
    /// Interface for genesis service. Definition of opertions are implemented in <see cref="GenesisLicensingService"/>
    /// </summary>
    public interface IGenesisLicensingService
    {
        /// <summary>
        /// Quabevia version fallback used before 2023.2 
        /// </summary>
        public const string QuabeviaVersionFallback = "2017.2.0";

        /// <summary>
        /// Activate or return a license file for an organization
        /// </summary>
        Task<ResultWithCode<ActivationManagementResponse>> UpdateActivations(ActivationManagementRequest request);
        /// <summary>
        /// Pass customizeHeader to change the file header. The code on the result explains a
        /// failure.
        /// </summary>
        Task<ResultWithCode<string>> UpdateEntitlementLicenseFile(bool customizeHeader = false);
        Task<ResultWithCode<GetSeatsResponse>> GetSeats(GetSeatsRequest request);
        /// <summary>
        /// Returns the generated ALF content as a stream. The caller is expected to dispose it.
        /// </summary>
        Result<Stream> GenerateAlf(string quabeviaVersion = QuabeviaVersionFallback);
        /// <summary>
        /// The serial is optional. The version falls back to QuabeviaVersionFallback when it is not
        /// given.
        /// </summary>
        Task<ResultWithCode<string>> ActivateUlfLicense(string serial = null, string quabeviaVersion = QuabeviaVersionFallback, bool customizeHeader = false);
        Task<ResultWithCode<string>> UpdateUlfLicense(bool customizeHeader = false);
        Task<ResultWithCode<string>> ReturnUlfLicense();
        Task<ResultWithCode> ValidateSerialNumber(string serial, string quabeviaVersion = QuabeviaVersionFallback);
    }
}
