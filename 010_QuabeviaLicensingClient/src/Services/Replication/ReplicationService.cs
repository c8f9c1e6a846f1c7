using System;
using System.Net.Http;
using System.Threading.Tasks;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.Client.Services.Replication
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class ReplicationService : IReplicationService
    {
        public ReplicationService(HttpClient httpClient) => throw new NotImplementedException();

        public Task<bool> Replicate(ProductType? productType) => throw new NotImplementedException();
        public bool TryInitialize(out string errorMessage) => throw new NotImplementedException();
    }
}
