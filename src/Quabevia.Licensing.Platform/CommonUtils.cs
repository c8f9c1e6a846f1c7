using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Quabevia.Licensing.Platform
{
    public static class CommonUtils
    {
        /// <summary>
        /// The given name when no file has it; otherwise the first free "name (N).ext" beside it.
        /// </summary>
        public static string GetUniqueFileName(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return fileName;
            }

            var directory = Path.GetDirectoryName(fileName) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            for (var i = 1; ; i++)
            {
                var candidate = Path.Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>
        /// Reverses the XML escaping of machine bindings; "&amp;" goes last so that an escaped
        /// "&amp;lt;" comes back as "&lt;".
        /// </summary>
        public static string FormatXmlUnEscape(this string escaped)
        {
            return escaped?.Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&gt;", ">")
                .Replace("&lt;", "<")
                .Replace("&amp;", "&");
        }

        /// <summary>
        /// "Product/Version" of the entry assembly.
        /// </summary>
        public static string GetUserAgentFromEntryAssembly()
        {
            var (product, version) = GetProductAndVersionFromAssembly();
            return $"{product.Replace(" ", string.Empty)}/{version}";
        }

        /// <summary>
        /// An absolute http or https URL with a host, e.g. "https://licensing.example/" or
        /// "http://127.0.0.1:8080".
        /// </summary>
        public static bool TryGetValidServiceUrl(string url, out Uri serviceUrl)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !string.IsNullOrEmpty(uri.Host))
            {
                serviceUrl = uri;
                return true;
            }

            serviceUrl = null;
            return false;
        }

        /// <summary>
        /// Product name and informational version of the entry assembly (falling back to its name
        /// and version).
        /// </summary>
        public static (string, string) GetProductAndVersionFromAssembly()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? name.Name;
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? name.Version?.ToString();
            return (product, version);
        }

        /// <summary>
        /// SHA-1 of the UTF-8 bytes of the value.
        /// </summary>
        public static byte[] ComputeSHA1Hash(string value)
        {
            return SHA1.HashData(Encoding.UTF8.GetBytes(value));
        }
    }
}
