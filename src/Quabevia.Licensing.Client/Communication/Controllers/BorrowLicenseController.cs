/*
 * Validates a borrow request and asks the orchestrator to borrow a license lease for the given
 * number of days and product type. The orchestrator's result code is passed straight through in
 * the reply.
 */
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers
{
    class BorrowLicenseController : Controller<BorrowLicenseRequest>
    {
        readonly ILicensingOrchestrator m_Orchestrator;

        public BorrowLicenseController(ILicensingOrchestrator orchestrator)
        {
            m_Orchestrator = orchestrator;
        }

        public override Response HandleRequest(BorrowLicenseRequest licenseRequest)
        {
            // Rejects zero or negative day counts with 400 before any orchestrator call is made.
            if (licenseRequest.Days < 1)
            {
                return new BorrowLicenseResponse
                {
                    ResponseCode = 400,
                    ResponseStatus = $"Cannot borrow license for {licenseRequest.Days} days. Must be a valid number over 0."
                };
            }

            // An unknown or empty product type string becomes ProductType.None, and the call
            // blocks until the lease result arrives.
            var result = m_Orchestrator.BorrowLicenseLease(licenseRequest.Days, ConvertToProductType(licenseRequest.ProductType)).ConfigureAwait(false).GetAwaiter().GetResult();

            if (!result.Success)
            {
                return new BorrowLicenseResponse
                {
                    ResponseCode = result.Code,
                    ResponseStatus = result.Error,
                };
            }
            
            return new BorrowLicenseResponse
            {
                ResponseCode = result.Code,
                ResponseStatus = $"Successfully borrowed license for {licenseRequest.Days} days",
            };
        }
    }
}
