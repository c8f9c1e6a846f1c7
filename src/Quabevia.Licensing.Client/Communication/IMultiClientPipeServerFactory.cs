/*
 * Creates a pipe server for a pipe name, allowing 20 connections unless a different maximum is
 * given.
 */
namespace Quabevia.Licensing.Client.Communication
{
    public interface IMultiClientPipeServerFactory<out TPipeServer> where TPipeServer : MultiClientPipeServerBase
    {
        TPipeServer Create(string pipeName, int maxConnections = 20);
    }
}
