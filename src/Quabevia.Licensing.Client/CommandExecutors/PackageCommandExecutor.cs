/*
 * Runs the package access control list CLI commands: printing the bundled and locally stored
 * lists, or downloading the remote list and printing it. RunAsync picks the action from option
 * flags, runs it inside an analytics span, records its exit code, success and error, and returns
 * the exit code. Both actions print one package id per line. Disposing the executor also disposes
 * the package service it was given.
 */
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Services.Package;
using Quabevia.Licensing.EntitlementResolver.Package.Xml.Schema;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.Client.CommandExecutors;

internal class PackageCommandExecutor : IExecutor, IDisposable
{
    private readonly Options m_Options;
    private readonly TextWriter m_Output;
    private readonly IPackageService m_PackageService;

    public PackageCommandExecutor(Options opts, TextWriter output, IPackageService packageService)
    {
        m_Options = opts;
        m_Output = output;
        m_PackageService = packageService;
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

    private (string, Func<Task<Result<ExitCode>>>) GetAction(Options options)
    {
        // PackagesShowACL is checked first, so it wins when both flags are set. With neither flag,
        // RunAsync returns InvalidArguments without opening a span.
        if (options.PackagesShowACL)
        {
            return (nameof (options.PackagesShowACL), ShowAcl);
        }

        if (options.PackagesDownloadACL)
        {
            return (nameof (options.PackagesDownloadACL), DownloadAcl);
        }

        return (null, null);
    }


    private async Task PrintPackageList(PackageAccessControlList packageAccessControlList)
    {
        foreach (var package in packageAccessControlList.LicensedPackages)
        {
            await m_Output.WriteLineAsync(package.Id)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes the initialization error to the output so the user sees why the command stopped; the
    /// caller maps false to PackageServiceInitializationFailed.
    /// </summary>
    private async Task<bool> VerifyPackageServiceInitialization()
    {
        if (!m_PackageService.TryInitialize(out var error))
        {
            await m_Output.WriteLineAsync(error);
            return false;
        }
        return true;
    }


    /// <summary>
    /// Initializes the package service before fetching. A null list from the remote lookup is
    /// treated as a download failure, printed and returned as PaclDownloadFailed.
    /// </summary>
    private async Task<Result<ExitCode>> DownloadAcl()
    {
        if (!await VerifyPackageServiceInitialization())
        {
            return Result.Fail<ExitCode>("Package service not initialized.", ExitCode.PackageServiceInitializationFailed);
        }

        var packageAccessControlList = await m_PackageService.FindRemotePackageAccessControlList(CancellationToken.None, true).ConfigureAwait(false);
        if (packageAccessControlList != null)
        {
            await PrintPackageList(packageAccessControlList).ConfigureAwait(false);
            return Result.Ok(ExitCode.Success);
        }
        await m_Output.WriteLineAsync("An error occurred while downloading PACL file.").ConfigureAwait(false);
        return Result.Fail<ExitCode>("An error occurred while downloading PACL file.", ExitCode.PaclDownloadFailed);
    }


    /// <summary>
    /// Prints the bundled list first, then the local one. A missing local file returns
    /// PaclFileNotFound after the bundled list has already been printed. A null result from either
    /// getter prints only its heading, and the command still succeeds.
    /// </summary>
    private async Task<Result<ExitCode>> ShowAcl()
    {
        // The local file path is built from the user directory, a licenses subfolder, and the
        // package service's directory and file names, and is used here only for the existence
        // check and the message.
        var localPackageDataPath = Path.Combine(QuabeviaPaths.QuabeviaUserDirectory, "licenses", PackageService.k_PackagesDirectoryName);
        var paclFile = Path.Combine(localPackageDataPath, PackageService.k_PackageAccessControlListFileName);

        await m_Output.WriteLineAsync("LicensedPackages in bundled package access control list:")
            .ConfigureAwait(false);

        var bundledPackageAccessControlList = m_PackageService.GetBundledPackageAccessControlList();
        if (bundledPackageAccessControlList != null)
        {
            await PrintPackageList(bundledPackageAccessControlList)
                .ConfigureAwait(false);
        }

        await m_Output.WriteLineAsync("LicensedPackages in local package access control list:")
            .ConfigureAwait(false);

        if (!File.Exists(paclFile))
        {
            await m_Output.WriteLineAsync($"Local PACL file not found: {paclFile}")
                .ConfigureAwait(false);
            return Result.Fail<ExitCode>("Local PACL file not found", ExitCode.PaclFileNotFound);
        }

        var packageAccessControlList = m_PackageService.GetLocalPackageAccessControlList();
        if (packageAccessControlList != null)
        {
            await PrintPackageList(packageAccessControlList)
                .ConfigureAwait(false);
        }

        return Result.Ok(ExitCode.Success);
    }

    /// <summary>
    /// Disposes the injected package service, so that service must not be used after this executor
    /// is disposed.
    /// </summary>
    public void Dispose() => m_PackageService?.Dispose();

}
