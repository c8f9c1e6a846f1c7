/*
 * Configures the multi-client pipe server for two-way traffic and gives it a per-user default pipe
 * name, which the base class compares, ignoring case, with the configured name to tell whether it
 * serves the primary channel.
 */
using System.IO.Pipes;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Communication;

namespace Quabevia.Licensing.Client;

public class MultiClientPipeServer : MultiClientPipeServerBase
{
    public static readonly string DefaultPipeName = "Quabevia-LicenseClient-" + Environment.UserName;

    protected override string GetDefaultPipeName { get; } = DefaultPipeName;

    public MultiClientPipeServer(ILogger<MultiClientPipeServer> logger, string pipeName, IPipeHandlerFactory pipeHandlerFactory, int maxConnections = 20) : base(logger, pipeName, pipeHandlerFactory, maxConnections) {}

    protected override PipeDirection PipeDirection => PipeDirection.InOut;
}
