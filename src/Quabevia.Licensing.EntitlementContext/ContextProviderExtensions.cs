using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.EntitlementContext
{
    /// <summary>
    /// Define extension methods for the <see cref="IContextProvider"/> instances.
    /// </summary>
    public static class ContextProviderExtensions
    {
        /// <summary>
        /// Obtains the value by <paramref name="key"/> from <paramref name="provider"/>.
        /// </summary>
        /// <param name="provider">The provider from which to get the data. Must not be <c>null</c>.</param>
        /// <param name="key">The key value to be obtained. Must not be <c>null</c> or empty.</param>
        /// <returns>The value corresponding to the key.</returns>
        /// <exception cref="KeyNotFoundException">If the key is not found.</exception>
        public static string GetValue(this IContextProvider provider, string key)
        {
            // A key that is found with a null value returns null rather than throwing.
            if (!provider.TryGetValue(key, out string value))
            {
                throw new KeyNotFoundException();
            }
            return value;
        }

        /// <summary>
        /// Obtains the value by <paramref name="key"/> from <paramref name="provider"/>.
        /// </summary>
        /// <param name="provider">The provider from which to get the data. Must not be <c>null</c>.</param>
        /// <param name="key">The key value to be obtained. Must not be <c>null</c> or empty.</param>
        /// <returns>The value corresponding to the key, or <c>null</c> if the key is not found.</returns>
        public static string GetValueOrNull(this IContextProvider provider, string key)
        {
            if (!provider.TryGetValue(key, out string value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Obatin a clone of the provider entry map.
        /// </summary>
        /// <param name="provider">The provider from which to get the data. Must not be <c>null</c>.</param>
        /// <returns>Entry map (clone).</returns>
        public static IDictionary<string, string> Dump(this IContextProvider provider) =>
            provider.Keys.Where(key => !string.IsNullOrWhiteSpace(provider.GetValueOrNull(key))).ToDictionary(k => k, provider.GetValue);

        /// <summary>
        /// Returns a cached version of the provider.
        /// </summary>
        /// <param name="provider">
        /// The provider for which to cache the values obtained. Must not be <c>null</c>.
        /// </param>
        /// <param name="invalidationPeriod">
        /// The period at which to invalidate the cache.
        /// Must not be less than 10 seconds. Optional. Default is 1 hour.
        /// </param>
        /// <returns>An instance of <see cref="CachedContextProvider"/> for the specified provider.</returns>
        public static IContextProvider WithCaching(this IContextProvider provider, TimeSpan? invalidationPeriod = null) =>
            new CachedContextProvider(provider, invalidationPeriod);

        /// <summary>
        /// Creates a machine ID from the legacy machine bindings.
        /// </summary>
        /// <remarks>
        /// <paramref name="context"/> needs to include the Legacy.MachineBinding bindings.
        /// </remarks>
        /// <param name="context">
        /// The provider from which to get the data. Must not be <c>null</c>.
        /// </param>
        /// <param name="runtimeInfo">
        /// Runtime info from which to take the operative system information. If <c>null</c>, the runtime
        /// information from the current platform will be used.
        /// </param>
        /// <returns>The machine ID corresponding to the specified context data.</returns>
        public static string GetMachineId(this IContextProvider context, IRuntimeInfo runtimeInfo = null)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // An explicit runtimeInfo lets the Windows and non-Windows branches be chosen
            // regardless of the host.
            var runtime = runtimeInfo ?? PlatformHelper.RuntimeInfo;

            // Missing bindings leave these variables null, which concatenate as empty strings, so
            // absent values never throw.
            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding1, out string task4);
            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding2, out string cpuInfo);
            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding5, out string macAddress);

            // Off Windows, binding 2 is used when non-empty and binding 5 only otherwise. Example:
            // binding 1 "A", binding 2 "", binding 5 "M" hashes "AM".
            var thirdArgument = cpuInfo;
            if (string.IsNullOrEmpty(thirdArgument))
            {
                thirdArgument = macAddress;
            }

            var arg = task4 + thirdArgument;

            // On Windows the fallback is replaced by bindings 1, 2 and 4 joined in that order.
            // Changing the order or a source changes every existing ID for the same machine.
            if (runtime.IsWindows)
            {
                context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding4, out string tpmLevel);
                arg = task4 + cpuInfo + tpmLevel;
            }

            // This is the SHA-1 of the UTF-8 bytes, Base64 encoded. The 20-byte digest always
            // gives 28 characters.
            using (var sha1 = new SHA1Managed())
            {
                return System.Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(arg)));
            }
        }

        /// <summary>
        /// The same scheme applies on every platform: bindings 5, 2 and 4 are joined in that order,
        /// with null counted as empty. Reordering yields different IDs for the same machine.
        /// </summary>
        public static string GetMachineId2(this IContextProvider context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding5, out string macAddress);
            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding2, out string serialId);
            context.TryGetValue(LegacyLicense.LegacyMachineBindingsContextProvider.LegacyBinding4, out string machineId);

            var arg = macAddress + serialId + machineId;
            using (var sha1 = new SHA1Managed())
            {
                return System.Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(arg)));
            }
        }       
    }
}
