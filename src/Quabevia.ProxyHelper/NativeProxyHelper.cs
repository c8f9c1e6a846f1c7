/*
 * Calls a native library export that takes a URL and returns its proxy authentication string, with
 * both marshalled as ANSI C strings.
 */
using System.Runtime.InteropServices;

namespace Quabevia.ProxyHelper;

internal class NativeProxyHelper
{
    internal const string NativeLibPath = "NativeProxyHelper";

    [DllImport(NativeLibPath, EntryPoint = "ProxyHelperGetProxyAuthentication")]
    [return: MarshalAs(UnmanagedType.LPStr)]
    private static extern string GetProxyAuthenticationInternal([MarshalAs(UnmanagedType.LPStr)] string url);

    public static string GetProxyAuthentication(string url)
    {
        return GetProxyAuthenticationInternal(url);
    }
}
