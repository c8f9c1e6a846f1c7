/*
 * Supplies proxy credentials to .NET networking: each GetCredential call asks the IProxyHelper for
 * the absolute URI's authentication string and returns null when it is null or empty, otherwise a
 * user and password split from it.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.Extensions.Logging;

namespace Quabevia.ProxyHelper;

public class ProxyHelperCredentials : ICredentials
{
    private readonly IProxyHelper _proxyHelper;
    private readonly ILogger _logger;

    public ProxyHelperCredentials(ILogger<ProxyHelperCredentials> logger)
    {
        _logger = logger;
        _proxyHelper = new ProxyHelper(logger);
    }

    /// <summary>
    /// Chaining to the public constructor first builds a default ProxyHelper, which this body then
    /// replaces with the supplied helper.
    /// </summary>
    internal ProxyHelperCredentials(ILogger<ProxyHelperCredentials> logger, IProxyHelper proxyHelper)
        : this(logger)
    {
        _proxyHelper = proxyHelper;
    }

    public NetworkCredential? GetCredential(Uri uri, string authType)
    {
        return GetProxyHelperCredential(uri);
    }

    private NetworkCredential? GetProxyHelperCredential(Uri uri)
    {
        var authentication  = _proxyHelper.GetProxyAuthentication(uri.AbsoluteUri);
        if (string.IsNullOrEmpty(authentication))
        {
            _logger.LogDebug($"No authentication found for the given URI '{uri.AbsoluteUri}'");
            return null;
        }

        // The limit of 2 keeps later colons in the password, so "u:p:q" gives user "u" and
        // password "p:q".
        var userAndPassword = authentication.Split(':', 2);
        _logger.LogDebug(
            $"Found credential with username '{userAndPassword.FirstOrDefault()}' for URI '{uri.AbsoluteUri}'");
        return new NetworkCredential(userAndPassword.FirstOrDefault(), userAndPassword.LastOrDefault());
    }
}
