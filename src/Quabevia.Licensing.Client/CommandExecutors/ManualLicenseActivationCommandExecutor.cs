/*
 * Runs one of two manual activation CLI commands chosen by option flags: writing a license
 * activation file for a folder, product name and version, or generating an ALF request from a file
 * path and version. RunAsync picks the action, runs it inside an analytics span, copies the
 * result's exit code, success flag and error onto the span, and returns the exit code. Each action
 * writes a progress line and then either the service's output or its error text to the given
 * writer.
 */
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Services.LicenseActivation;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.CommandExecutors;

internal class ManualLicenseActivationCommandExecutor : IExecutor
{
    private readonly Options m_Options;
    private readonly TextWriter m_Output;
    private readonly IManualLicenseActivationService m_LicenseActivationService;

    public ManualLicenseActivationCommandExecutor(Options opts, TextWriter consoleOut, IManualLicenseActivationService licenseActivationService)
    {
        m_Options = opts;
        m_Output = consoleOut;
        m_LicenseActivationService = licenseActivationService;
    }

    public async Task<ExitCode> RunAsync()
    {
        (var operationName, var action) = GetAction(m_Options);

        if (operationName == null && action == null)
        {
            return ExitCode.InvalidArguments;
        }

        using var analyticEvent = LicensingClientAnalytics.ClientCliCommandSpan(operationName);

        var result = await action();

        analyticEvent.SetExitCode((int)result.Value);
        analyticEvent.SetIsSuccess(result.Success);
        analyticEvent.SetReason(result.Error);

        return result.Value;
    }

    /// <summary>
    /// GenerateActivationFile is checked before GenerateAlfFile, so when both flags are set only
    /// the activation file is produced. With neither flag, both parts are null and RunAsync returns
    /// InvalidArguments without opening a span.
    /// </summary>
    private (string, Func<Task<Result<ExitCode>>>) GetAction(Options options)
    {
        if (options.GenerateActivationFile)
        {
            return (nameof (options.GenerateActivationFile), () => GenerateLicenseActivationFile(options.ActivationFolderPath, options.ActivationProductName, options.ActivationProductVersion));
        }

        if (options.GenerateAlfFile)
        {
            return (nameof (options.GenerateAlfFile), () => GenerateAlfRequest(options.ActivationFilePath, options.ActivationProductVersion));
        }

        return (null, null);
    }

    /// <summary>
    /// On failure the service's error is printed, but the Result passes only a fixed message along
    /// with GenerateLicenseActivationFailed, so the analytics reason does not include the service
    /// error.
    /// </summary>
    private async Task<Result<ExitCode>> GenerateAlfRequest(string filePath, string quabeviaVersion)
    {
        await m_Output.WriteLineAsync("Generating license activation file ...");
        var result = m_LicenseActivationService.ProcessAlfGenerationRequest(filePath, quabeviaVersion);
        if (result.Success)
        {
            await m_Output.WriteLineAsync(result.Value);
            return Result.Ok(ExitCode.Success);
        }
        await m_Output.WriteLineAsync("Failed to generate ALF file");
        await m_Output.WriteLineAsync(result.Error);
        return Result.Fail<ExitCode>("Failed to generate ALF file", ExitCode.GenerateLicenseActivationFailed);
    }

    /// <summary>
    /// Same flow as the ALF request: the service's text is printed on either outcome, and only the
    /// fixed message reaches the analytics reason.
    /// </summary>
    private async Task<Result<ExitCode>> GenerateLicenseActivationFile(string folderPath, string productName, string productVersion)
    {
        await m_Output.WriteLineAsync("Generating license activation file ...");

        var request = new
            ManualLicenseActivationRequest()
            {
                FilePath = folderPath,
                ProductName = productName,
                ProductVersion = productVersion
            };
        var result = m_LicenseActivationService.ProcessEntitlementActivationRequest(request);
        if (result.Success)
        {
            await m_Output.WriteLineAsync(result.Value);
            return Result.Ok(ExitCode.Success);
        }
        await m_Output.WriteLineAsync(result.Error);
        return Result.Fail<ExitCode>("Failed to generate license activation file.", ExitCode.GenerateLicenseActivationFailed);
    }
}
