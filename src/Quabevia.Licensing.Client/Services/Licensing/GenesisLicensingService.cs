/*
 * Manages this machine's license files through the Genesis client. It refreshes an entitlement XML
 * file and runs the ULF activate, update and return flows. The entitlement path asks Genesis for a
 * new license document and writes it. When Genesis answers 404005 it deletes the local file
 * instead, and a static lock keeps the write and the delete from overlapping. Each ULF flow
 * creates a UlfTransaction that carries a transaction id, the request and response streams and the
 * Rx id between steps chained with OnSuccess, and GetTransactionResult turns the final outcome
 * into a message. Disk writes and deletes run under Polly retry policies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Retry;
using Quabevia.Licensing.Client.Services.Helpers;
using Quabevia.Licensing.Client.Utilities;
using Quabevia.Licensing.Client.Utilities.Parser;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Quabevia.Licensing.Genesis;
using Quabevia.Licensing.Genesis.Models;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.FileSystem;
using static Quabevia.Licensing.Client.Services.Helpers.UlfLicensingUtilities;

namespace Quabevia.Licensing.Client.Services.Licensing
{
    /// <summary>
    /// Holds only injected services and retry policies built once in the constructor. Per-operation
    /// state lives in UlfTransaction.
    /// </summary>
    public class GenesisLicensingService : IGenesisLicensingService
    {
        private readonly ILogger<GenesisLicensingService> m_Logger;
        private readonly IGenesisClient m_GenesisClient;
        private readonly IFileSystem m_FileSystem;
        private readonly IContextProvider m_ContextProvider;
        private readonly IContextValidator m_ContextValidator;
        private readonly IRuntimeInfo m_RuntimeInfo;
        /// <summary>
        /// Static, so it is shared by every instance in the process. Only the entitlement write and
        /// delete take it; the ULF file steps do not.
        /// </summary>
        private static object s_EntitlementFileLock = new object();
        private readonly ILicensePublicKeyCertificateStore m_CertificateStore;
        /// <summary>
        /// Used by WriteLicenseFile. It retries any exception three times after the first attempt,
        /// with jittered delays that start near 100 ms.
        /// </summary>
        private readonly AsyncRetryPolicy m_UlfSaveRetryPolicy;
        /// <summary>
        /// Used in the finally block of WriteLicenseFile. It retries twice, each time after a fixed
        /// 100 ms wait, so there are up to three attempts.
        /// </summary>
        private readonly RetryPolicy m_EnsureQuabeviaDirectoryPolicy;
        /// <summary>
        /// A failure with this code makes UpdateUlfLicense delete the local ULF file instead of
        /// only reporting the failure.
        /// </summary>
        private const int k_SerialActivationErrorCode = 448;

        public GenesisLicensingService(ILogger<GenesisLicensingService> logger, IGenesisClient genesisClient, IFileSystem fileSystem, IContextProvider contextProvider, IContextValidator contextValidator, ILicensePublicKeyCertificateStore certificateStore, IRuntimeInfo runtimeInfo = null)
        {
            m_Logger = logger;
            m_GenesisClient = genesisClient;
            m_FileSystem = fileSystem;
            m_ContextProvider = contextProvider;
            m_ContextValidator = contextValidator;
            m_CertificateStore = certificateStore;
            // runtimeInfo is optional. Without it the platform default is used to generate
            // requests and to validate licenses.
            m_RuntimeInfo = runtimeInfo ?? PlatformHelper.RuntimeInfo;
            // Yields three delays, so a save gets up to four attempts in total.
            var delay = Backoff.DecorrelatedJitterBackoffV2(TimeSpan.FromMilliseconds(100), 3);
            m_UlfSaveRetryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(delay, (exception, span, retryCount, context) =>
                {
                    m_Logger.LogError(exception,
                        "An error occurred while saving the ULF license (attempt {RetryCount}/{TotalRetryCount} will try again in {TotalMilliseconds}ms): {ExceptionMessage}",
                        retryCount, 3, (int)span.TotalMilliseconds, exception.Message);
                });
            m_EnsureQuabeviaDirectoryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(
                Enumerable
                    .Range(1, 2)
                    .Select(_ => TimeSpan.FromMilliseconds(100)), (exception, span, retryCount, context) =>
                {
                    m_Logger.LogError(exception,
                        "An error occurred while creating and setting permission on: {QuabeviaCommonDirectory} (attempt {RetryCount}/{TotalRetryCount} will try again in {TotalMilliseconds}ms): {ExceptionMessage}",
                        QuabeviaPaths.QuabeviaCommonDirectory, retryCount, 3, (int)span.TotalMilliseconds, exception.Message);
                });
        }

        public Task<ResultWithCode<ActivationManagementResponse>> UpdateActivations(ActivationManagementRequest request)
        {
            // The context is filled only when the caller left it null, and it is written into the
            // caller's own request object.
            if (request.Context == null)
                request.Context = m_ContextProvider.Dump();

            return m_GenesisClient.UpdateActivations(request);
        }

        /// <summary>
        /// Asks for an updated ULF license from Genesis and update the QuabeviaEntitlementLicense.xml file
        /// </summary>
        public async Task<ResultWithCode<string>> UpdateEntitlementLicenseFile(bool customizeHeader = false)
        {
            try
            {
                m_Logger.LogInformation("Attempting to contact genesis update license api");

                // The as-cast yields null if Dump returns anything other than a Dictionary<string,
                // string>, and the request then goes out without a context.
                var request = new UpdateLicenseRequest
                {
                    Context = m_ContextProvider.Dump() as Dictionary<string, string>
                };

                var licenseQueryResponse = await m_GenesisClient.UpdateLicenses(request, customizeHeader);
                if (licenseQueryResponse.Success)
                {
                    // Malformed XML in the response throws while loading, before the existing file
                    // is overwritten, and ends in the catch below with code 5000.
                    var result = WriteEntitlementLicense(licenseQueryResponse);
                    
                    // The value is an empty string, but Genesis's own code is kept.
                    return Result.Ok(string.Empty, result.Code);
                }

                if (licenseQueryResponse.Code == 404005) // Special case when there is no activation
                {
                    var message = "No license activation found for this computer.";

                    // The delete message is null when no file existed, so nothing is appended
                    // then. Example: when a file is removed the message becomes "No license
                    // activation found for this computer. Entitlement license file deleted."
                    var deleteResult = DeleteRevokedEntitlementLicense();
                    var deleteMessage = deleteResult.Success ? deleteResult.Value : deleteResult.Error;
                    if (!string.IsNullOrWhiteSpace(deleteMessage))
                        message += $" {deleteMessage}";

                    m_Logger.LogDebug(message);
                    return Result.Fail<string>(licenseQueryResponse.Code, message);
                }

                // Any other failure code leaves the existing entitlement file untouched.
                m_Logger.LogWarning($"Failed to update license file. [Code: {licenseQueryResponse.Code}] {licenseQueryResponse.Error}");

                return Result.Fail<string>(licenseQueryResponse.Code, licenseQueryResponse.Error);
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "Exception caught while trying to update license: {LicensingClientPaths.QuabeviaEntitlementLicenseFilePath}", LicensingClientPaths.QuabeviaEntitlementLicenseFilePath);
                return Result.Fail<string>(5000, e.Message);
            }
        }
        
        private ResultWithCode<string> DeleteRevokedEntitlementLicense()
        {
            lock (s_EntitlementFileLock)
            {
                if (m_FileSystem.FileExists(LicensingClientPaths.QuabeviaEntitlementLicenseFilePath))
                {
                    m_Logger.LogInformation("Trying to delete entitlement license file...");

                    // Only IOException and UnauthorizedAccessException are retried, three times
                    // after waits of 20, 40 and 80 ms. ExecuteAndCapture reports the outcome
                    // instead of throwing once the retries run out.
                    var deleteOutcome = Policy.Handle<Exception>(ex 
                            => ex is IOException or UnauthorizedAccessException
                        )
                        .WaitAndRetry(Backoff
                                .ExponentialBackoff(TimeSpan.FromMilliseconds(20), 3)
                            , (exception, sleep, retry, context) => m_Logger.LogError("An error occured while trying to delete {LicensingClientPaths.QuabeviaEntitlementLicenseFileName} ({exception.Message}). Attempt #{Retry}, will try again in {SleepMs}ms", LicensingClientPaths.QuabeviaEntitlementLicenseFileName, exception.Message, retry, (int)sleep.TotalMilliseconds)
                        )
                        .ExecuteAndCapture(() => m_FileSystem.DeleteFile(LicensingClientPaths.QuabeviaEntitlementLicenseFilePath));

                    // A delete that still fails after the retries gives code 1500, and the file
                    // stays in place.
                    if (deleteOutcome.Outcome == OutcomeType.Failure)
                    {
                        return Result.Fail<string>(1500, "Unable to delete the entitlement license file.");
                    }

                    m_Logger.LogInformation("Entitlement license file deleted. QuabeviaEntitlementLicense.xml");
                    // Both success paths carry 404005; only the value differs, and it is null when
                    // there was nothing to delete.
                    return Result.Ok("Entitlement license file deleted.", 404005);
                }
                
                m_Logger.LogDebug("Entitlement license doesn't exist, ignore and continue");
                return Result.Ok<string>(null, 404005);
            }
        }
        
        private ResultWithCode WriteEntitlementLicense(ResultWithCode<Stream> genesisResult)
        {
            m_Logger.LogInformation("Trying to write updated entitlement license file...");

            var xmlDocument = new XmlDocument();
            // The using disposes the Genesis response stream when this method returns.
            using var responseStream = genesisResult.Value;
            xmlDocument.Load(responseStream);

            // Only the save is locked. Parsing happens first, so XML that cannot be parsed never
            // replaces the file, and the lock is not held while the response is read.
            lock (s_EntitlementFileLock)
            {
                // Creates any missing parent directories, so the first save on a machine can
                // succeed.
                m_FileSystem.EnsureDirectoryPathToFile(LicensingClientPaths.QuabeviaEntitlementLicenseFilePath);
                xmlDocument.Save(LicensingClientPaths.QuabeviaEntitlementLicenseFilePath);
            }

            m_Logger.LogInformation("Successfully updated license file");
            // Passes the Genesis code through to the caller.
            return Result.From(genesisResult);
        }
        
        public Task<ResultWithCode<GetSeatsResponse>> GetSeats(GetSeatsRequest request)
        {
            // Forwarded unchanged. Unlike UpdateActivations, no context is filled in here.
            return m_GenesisClient.GetSeats(request);
        }

        public Result<Stream> GenerateAlf(string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback)
        {
            try
            {
                // Covers a caller who passes null or an empty string explicitly; the default value
                // applies only when the argument is omitted.
                if (string.IsNullOrEmpty(quabeviaVersion))
                {
                    m_Logger.LogInformation("Generate alf with default QuabeviaVersion: {QuabeviaVersionFallback}", IGenesisLicensingService.QuabeviaVersionFallback);
                    quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback;
                }
                var xmlDocument = UlfLicensingUtilities.GenerateUlfLicenseRequest(m_ContextProvider, quabeviaVersion, m_RuntimeInfo).ToXmlDocument();
                var stream = new MemoryStream();
                xmlDocument.Save(stream);
                // Rewinds so readers start at the beginning. The caller owns the stream, and in
                // the ULF flows the transaction disposes it.
                stream.Seek(0, SeekOrigin.Begin);
                return Result.Ok((Stream)stream);
            }
            catch (Exception e)
            {
                var message = $"An error occured while generating the ULF request: {e.Message}";
                m_Logger.LogError(e, message);
                // On failure the value is a null stream, so callers must check Success before
                // reading it.
                return Result.Fail(message, (Stream)null);
            }
        }

        public async Task<ResultWithCode<string>> ActivateUlfLicense(string serial = null, string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback, bool customizeHeader = false)
        {
            // await using disposes the transaction's request and response streams when the method
            // returns, whichever step ended the chain.
            await using var transaction = new UlfTransaction(m_Logger, LicenseCommand.Activate, serial, customizeHeader: customizeHeader);
            // Activation runs in this order: build a request from the current machine context,
            // send it, open an activation transaction that supplies the Rx id, fetch the license
            // with that id, then save it to disk.
            var result = await SetActivationRequestStream(transaction, quabeviaVersion)
                .OnSuccess(SendLicenseData)
                .OnSuccess(StartUlfActivation)
                .OnSuccess(GetUlfLicense)
                .OnSuccess(WriteLicenseFile);

            return GetTransactionResult(result);
        }

        public async Task<ResultWithCode<string>> UpdateUlfLicense(bool customizeHeader = false)
        {
            await using var transaction = new UlfTransaction(m_Logger, LicenseCommand.Update, customizeHeader: customizeHeader);
            // Update starts from the saved ULF file and skips StartUlfActivation, so the Rx id
            // comes from SendLicenseData alone.
            var result = await SetUlfRequestFromFile(transaction)
                .OnSuccess(SendLicenseData)
                .OnSuccess(GetUlfLicense)
                .OnSuccess(WriteLicenseFile)
                .OnFailure(async result =>
                {
                    // Only this code removes the file. The delete result replaces the failure, so
                    // a successful delete produces Ok 200 with "ULF license updated successfully".
                    if (result.Code == k_SerialActivationErrorCode)
                    {
                        transaction.Info($"ULF license activation is invalid. Removing ULF license." +
                                         $"[Error code: {result.Code:G}]");
                        return await DeleteLicenseFile(transaction);
                    }

                    return result;
                });


            return GetTransactionResult(result);
        }

        public async Task<ResultWithCode<string>> ReturnUlfLicense()
        {
            await using var transaction = new UlfTransaction(m_Logger, LicenseCommand.Return);

            // The local file is deleted only after Genesis has returned the license response. A
            // delete error then yields 1500, even though the return on the Genesis side has
            // already happened.
            var result = await SetUlfRequestFromFile(transaction)
                .OnSuccess(SendLicenseData)
                .OnSuccess(GetUlfLicense)
                .OnSuccess(DeleteLicenseFile);

            return GetTransactionResult(result);
        }

        private async Task<ResultWithCode<UlfTransaction>> GetUlfLicense(UlfTransaction transaction)
        {
            transaction.Debug($"Getting ULF license request for {transaction.Command:G} operation");
            var request = transaction.LicenseRequestStream;
            var command = transaction.Command;

            // The Rx id set by an earlier step is required. Without it Genesis is not called and
            // 502 is returned.
            if (string.IsNullOrEmpty(transaction.RxId))
                return Result.Fail(502, $"rxId not found in UlfTransaction ({transaction.Command:G})", transaction);

            var getLicense = await m_GenesisClient.GetUlfLicense(request, command, transaction.TxId, transaction.RxId, transaction.CustomizeHeader);
            if (!getLicense.Success)
                return Result.Fail(getLicense.Code, getLicense.Error, transaction);

            // WriteLicenseFile reads this stream later, and the transaction disposes it.
            transaction.LicenseResponseStream = getLicense.Value;
            return Result.Ok(transaction, 200);
        }

        private async Task<ResultWithCode<UlfTransaction>> SendLicenseData(UlfTransaction transaction)
        {
            transaction.Debug($"Sending ULF license request for {transaction.Command:G} operation");

            // The request stream is sent once here and is needed again by GetUlfLicense. Its
            // contents are therefore copied into a second stream, which replaces it on the
            // transaction.
            var ulfStreamForSecondRequest = new MemoryStream();
            await transaction.LicenseRequestStream.CopyToAsync(ulfStreamForSecondRequest);

            var ulfLicenseResult = await m_GenesisClient.SendLicenseData(transaction.LicenseRequestStream, transaction.Command, transaction.TxId);
            if (!ulfLicenseResult.Success)
                return Result.Fail(ulfLicenseResult.Code, ulfLicenseResult.Error, transaction);

            // If the response has no value, RxId becomes null. GetUlfLicense then rejects it with
            // 502 unless StartUlfActivation sets a new Rx id first.
            var rxId = ulfLicenseResult.Value?.Rx;

            transaction.RxId = rxId;
            transaction.LicenseRequestStream = ulfStreamForSecondRequest;

            return Result.Ok(transaction, ulfLicenseResult.Code);
        }

        private async Task<ResultWithCode<UlfTransaction>> StartUlfActivation(UlfTransaction transaction)
        {
            // A null serial selects a personal license. The constructor trims serials, so a serial
            // made only of spaces becomes an empty string and still takes the Pro path.
            var isPersonal = transaction.SerialNumber == null;

            transaction.Debug($"Sending ULF activation transaction request for {(isPersonal ? "Personal" : "Pro")} license");
            var transactionData = isPersonal
                ? UlfLicenseTransactionRequest.ForPersonalLicense()
                : UlfLicenseTransactionRequest.ForProLicense(transaction.SerialNumber);

            var response = await m_GenesisClient.BeginUlfLicenseTransaction(transactionData, transaction.TxId);
            if (!response.Success)
                return Result.Fail(response.Code, response.Error, transaction);

            // Overwrites the Rx id that SendLicenseData set. During activation, GetUlfLicense uses
            // this one.
            transaction.RxId = response.Value?.Transaction?.Rx;

            return Result.Ok(transaction, 200);
        }

        private Task<ResultWithCode<UlfTransaction>> SetActivationRequestStream(UlfTransaction transaction, string quabeviaVersion)
        {
            transaction.Debug($"Generating ULF for {transaction.Command:G} request");
            // Synchronous work wrapped in a completed task so that it can start the OnSuccess
            // chain. A generation failure maps to code 1500.
            var generateAlfResult = GenerateAlf(quabeviaVersion);
            if (!generateAlfResult.Success)
            {
                transaction.Error(generateAlfResult.Error, null);
                return Task.FromResult<ResultWithCode<UlfTransaction>>(
                    Result.Fail(1500, generateAlfResult.Error, transaction));
            }

            transaction.LicenseRequestStream = generateAlfResult.Value;

            return Task.FromResult<ResultWithCode<UlfTransaction>>(Result.Ok(transaction, 200));
        }

        private async Task<ResultWithCode<UlfTransaction>> SetUlfRequestFromFile(UlfTransaction transaction)
        {
            var licenseFileName = transaction.LicenseFilePath;
            // A missing file fails with 1404, while read and validation failures below use 1400.
            if (!File.Exists(licenseFileName))
                return Result.Fail(1404,
                    $"Ulf license file not found ({licenseFileName})", transaction);

            transaction.Debug($"Using license file ({licenseFileName}) for ULF {transaction.Command:G} request");

            var licenseXmlResult = await ReadUlfLicenseXml(licenseFileName, m_CertificateStore);
            if (!licenseXmlResult.Success)
            {
                transaction.Error(licenseXmlResult.Error, null);
                return Result.Fail(1400, licenseXmlResult.Error, transaction);
            }

            var licenseXml = licenseXmlResult.Value;

            // The stored license must still match the current machine context before it is sent
            // again.
            var ulfValidationResult = UlfLicensingUtilities.ValidateLicenseData(new UlfLicense(licenseXml), m_ContextProvider, m_ContextValidator, m_RuntimeInfo);
            if (!ulfValidationResult.Success)
                return Result.Fail(1400, ulfValidationResult.Error, transaction);

            // Falls back to an empty user name when the context has no EnvironmentUser entry.
            if (!m_ContextProvider.TryGetValue("EnvironmentUser", out var user))
                user = string.Empty;
            // Reuses the version recorded in the license; the fallback applies only when the
            // license has none.
            licenseXml.SetSystemInfo(m_ContextProvider, user, licenseXml.License.ClientProvidedVersion?.Value ?? IGenesisLicensingService.QuabeviaVersionFallback);

            var requestStream = new MemoryStream();
            await licenseXml.Save(requestStream);
            // Rewinds so that SendLicenseData sends the document from its start.
            requestStream.Position = 0;

            transaction.LicenseRequestStream = requestStream;

            return Result.Ok(transaction, 200);
        }

        private static Task<ResultWithCode<UlfTransaction>> DeleteLicenseFile(UlfTransaction transaction)
        {
            var licenseFileName = transaction.LicenseFilePath;
            transaction.Debug($"Deleting license file {licenseFileName}");
            try
            {
                // File.Delete does not throw when only the file is missing, so a file that is
                // already gone still counts as success.
                File.Delete(licenseFileName);
            }
            catch (Exception ex)
            {
                transaction.Error($"An error occured while deleting license {licenseFileName}: {ex.Message}", ex);
                return Task.FromResult<ResultWithCode<UlfTransaction>>(
                    Result.Fail(1500,
                        $"License was returned but could not be deleted ({ex.Message})", transaction));
            }

            return Task.FromResult<ResultWithCode<UlfTransaction>>(Result.Ok(transaction, 200));
        }

        private async Task<ResultWithCode<UlfTransaction>> WriteLicenseFile(UlfTransaction transaction)
        {
            var licenseFileName = transaction.LicenseFilePath;
            // The finally block below runs on every exit, including the early 500 return and the
            // failure returns, and its outcome is ignored.
            try
            {
                try
                {
                    // Parsing comes first, so an unreadable response fails with 500 before the
                    // existing license file is touched.
                    var xmlResult = await transaction.LicenseResponseStream.ReadXml();
                    if (!xmlResult.Success) return Result.Fail(500, xmlResult.Error, transaction);

                    // Each attempt recreates the directory path and truncates the file through
                    // File.Create, so a retry overwrites any partial write from a failed attempt.
                    var writeResult = await m_UlfSaveRetryPolicy.ExecuteAndCaptureAsync(async () =>
                    {
                        m_FileSystem.EnsureDirectoryPathToFile(licenseFileName);
                        await using var licenseStream = File.Create(licenseFileName);
                        await xmlResult.Value.Save(licenseStream);
                    });
                    // Reached only after all four attempts have failed; the captured exception is
                    // not passed on, only the fixed message.
                    if (writeResult.Outcome == OutcomeType.Failure)
                        return Result.Fail((int) ClientGenesisResponseCode.UlfLicenseCreationError, "Unable to save the ulf license to the disk", transaction);
                }
                catch (Exception e)
                {
                    // Catches exceptions thrown outside the retry, such as those from reading the
                    // response, and reports them with the same creation error code.
                    transaction.Error($"An error occured while saving the ULF file {licenseFileName}: {e.Message}", e);
                    return Result.Fail((int) ClientGenesisResponseCode.UlfLicenseCreationError, $"ULF license was successfully activated but could not be saved ({e.Message})", transaction);
                }
            }
            finally
            {
                // Ensure the permissions are set on the directories
                m_EnsureQuabeviaDirectoryPolicy.ExecuteAndCapture(
                    () => m_FileSystem.EnsureDirectoryPathToFile(licenseFileName));
            }

            return Result.Ok(transaction, 200);
        }
        
        /// <summary>
        /// Runs the activation steps only up to opening the Genesis transaction, so no license is
        /// fetched or written. Only the code and the error are returned.
        /// </summary>
        public async Task<ResultWithCode> ValidateSerialNumber(string serial, string quabeviaVersion = IGenesisLicensingService.QuabeviaVersionFallback)
        {
            await using var transaction =
                new UlfTransaction(m_Logger, LicenseCommand.Activate, serial);
            var result = await SetActivationRequestStream(transaction, quabeviaVersion)
                .OnSuccess(SendLicenseData)
                .OnSuccess(StartUlfActivation);

            if (result.Success)
                return ResultWithCode.Ok(200);

            return ResultWithCode.Fail(result.Code, result.Error);
        }
        
        private ResultWithCode<string> GetTransactionResult(ResultWithCode<UlfTransaction> result)
        {
            if (!result.Success)
            {
                // Value can be null on failure, hence the null-conditional accesses in the log
                // call.
                m_Logger.LogError("[{TxId}] An error occured while performing the ULF {Command:G} operation: {Error}",
                    result.Value?.TxId,
                    result.Value?.Command,
                    result.Error);
                return Result.Fail<string>(result.Code, result.Error);
            }

            // Each LicenseCommand used in this file maps to a verb; any other value throws.
            var action = result.Value.Command switch
            {
                LicenseCommand.Update => "updated",
                LicenseCommand.Return => "returned",
                LicenseCommand.Activate => "activated",
                _ => throw new ArgumentOutOfRangeException(nameof(result)),
            };

            var message = "ULF license " + action + " successfully";

            result.Value.Info(message);

            // The message is both logged with the transaction id and returned with code 200.
            return Result.Ok(message, 200);
        }

        /// <summary>
        /// State for one ULF operation, passed from step to step. It owns both streams and disposes
        /// them when the operation ends.
        /// </summary>
        internal class UlfTransaction : IAsyncDisposable
        {
            private readonly ILogger m_Logger;

            public UlfTransaction(ILogger logger, LicenseCommand command, string serialNumber = null, string licenseFilePath = null, bool customizeHeader = false)
            {
                m_Logger = logger;
                Command = command;
                // Trimming means a serial of only spaces becomes an empty string rather than null.
                SerialNumber = serialNumber?.Trim();
                // Every construction in this file omits licenseFilePath, so the ULF steps always
                // use QuabeviaPaths.UlfLicensePath.
                LicenseFilePath = licenseFilePath ?? QuabeviaPaths.UlfLicensePath;
                // The "N" format gives 32 hex digits without hyphens. The value prefixes every log
                // line of this transaction and is sent with each Genesis call.
                TxId = Guid.NewGuid().ToString("N");
                CustomizeHeader = customizeHeader;
                Info($"Starting Ulf transaction for {command:G} operation");
            }

            public string TxId { get; }

            /// <summary>
            /// Set by SendLicenseData and, during activation, overwritten by StartUlfActivation.
            /// </summary>
            public string RxId { get; set; }

            public LicenseCommand Command { get; }

            public string SerialNumber { get; }

            public string LicenseFilePath { get; }

            public bool CustomizeHeader{ get; }

            /// <summary>
            /// SendLicenseData replaces it with its copy, and DisposeAsync disposes only the
            /// current value.
            /// </summary>
            public Stream LicenseRequestStream { get; set; }

            public Stream LicenseResponseStream { get; set; }

            public void Debug(string message)
            {
                if(m_Logger.IsEnabled(LogLevel.Debug))
                    m_Logger.LogDebug("[{TxId}] {Message}", TxId, message);
            }

            public void Info(string message)
            {
                m_Logger.LogInformation("[{TxId}] {Message}", TxId, message);
            }

            /// <summary>
            /// The exception may be null, and the entry is then logged without one.
            /// </summary>
            public void Error(string message, Exception exception = null)
            {
                m_Logger.LogError(exception, "[{TxId}] {Message}", TxId, message);
            }

            public async ValueTask DisposeAsync()
            {
                // Either stream can still be null if the flow failed before setting it.
                if (LicenseRequestStream != null)
                    await LicenseRequestStream.DisposeAsync();

                if (LicenseResponseStream != null)
                    await LicenseResponseStream.DisposeAsync();
            }
        }
    }
}
