using System;

namespace Quabevia.Licensing.Client.Services.Replication
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class ReplicationServiceConfiguration
    {
        public ReplicationServiceConfiguration() => throw new NotImplementedException();
    }
}
