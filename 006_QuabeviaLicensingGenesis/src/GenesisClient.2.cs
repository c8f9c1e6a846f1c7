using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quabevia.Licensing.Genesis.Authentication;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Genesis
{
    /// <summary>
    /// GetUserInfo and GetIrsOptOutStatus return a plain Result; the rest return ResultWithCode.
    /// customizeHeader defaults to false wherever it appears.
    /// </summary>
    public interface IGenesisClient
    {
        Task<Result<UserInfo>> GetUserInfo(bool customizeHeader = false);
        Task<ResultWithCode<ActivationManagementResponse>> UpdateActivations(ActivationManagementRequest request);
        Task<ResultWithCode<Stream>> UpdateLicenses(UpdateLicenseRequest request, bool customizeHeader = false);
        Task<ResultWithCode<GetSeatsResponse>> GetSeats(GetSeatsRequest ordId);
        Task<ResultWithCode<LicenseResponse>> SendLicenseData(Stream license, LicenseCommand licenseCommand, string txId);
        Task<ResultWithCode<UlfLicenseTransactionResponse>> BeginUlfLicenseTransaction(UlfLicenseTransactionRequest request, string txId);
        Task<ResultWithCode<Stream>> GetUlfLicense(Stream license, LicenseCommand licenseCommand, string txId, string rxId, bool customizeHeader = false);
        Task<Result<UserIRSOptStatus>> GetIrsOptOutStatus(string userId, bool customizeHeader = false);
    }

    /// <summary>
    /// Values are explicit and non-contiguous; keep them fixed, since a cast to ushort yields these
    /// numbers.
    /// </summary>
    public enum LicenseCommand : ushort
    {
        UPDATE = 0x02,
        RETURN = 0x03,
        NEW = 0x09
    }
}
