/*
 * Contract for looking up the proxy authentication string for a URL.
 */
namespace Quabevia.ProxyHelper;

public interface IProxyHelper
{
    string GetProxyAuthentication(string url);
}
