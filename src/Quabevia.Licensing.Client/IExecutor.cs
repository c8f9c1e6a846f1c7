/*
 * Runs the client's main work and returns an ExitCode describing the outcome.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quabevia.Licensing.Client.Services;
using Quabevia.Licensing.EntitlementContext;

namespace Quabevia.Licensing.Client
{
    internal interface IExecutor
    {
        Task<ExitCode> RunAsync();
    }
}
