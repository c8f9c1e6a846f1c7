using System;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class InactiveLicenseFileCleaner
    {
        public InactiveLicenseFileCleaner() => throw new NotImplementedException();
    }
}
