/*
 * Picks the lookup by operating system: on Windows and macOS the call goes to the native library;
 * any other platform logs a warning and gets an empty string, which callers read as having no
 * credential.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace Quabevia.ProxyHelper;

public class ProxyHelper : IProxyHelper
{
    private readonly ILogger _logger;

    public ProxyHelper(ILogger logger)
    {
        _logger = logger;
    }

    public string GetProxyAuthentication(string url)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ||
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return NativeProxyHelper.GetProxyAuthentication(url);
        }

        _logger.LogWarning($"Platform '{RuntimeInformation.OSDescription}' not supported");
        return string.Empty;
    }
}
