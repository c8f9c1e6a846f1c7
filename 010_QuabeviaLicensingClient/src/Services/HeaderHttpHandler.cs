using System;
using System.Net.Http;

namespace Quabevia.Licensing.Client.Services
{
    // Placeholder until its own issue: every member throws NotImplementedException.
    public class HeaderHttpHandler : DelegatingHandler
    {
        public HeaderHttpHandler() => throw new NotImplementedException();

        public static (string, DateTime) TokenInfo
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }
    }
}
