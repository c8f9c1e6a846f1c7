/*
 * Runs replication for an optional product type and reports success as a bool, with setup through
 * TryInitialize.
 */
using System.Threading.Tasks;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.Client.Services.Replication
{
    public interface IReplicationService
    {
        Task<bool> Replicate(ProductType? productType);
        bool TryInitialize(out string errorMessage);
    }
}
