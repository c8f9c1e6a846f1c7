/*
 * Builds the context provider the client uses to describe the current machine and user.
 * ClientContextConfiguration reads feature flags and identifier keys from the services
 * configuration, falling back to built-in defaults. CreateInstance turns those flags into a
 * CompositeContextProvider. It always adds system information, then optionally adds legacy machine
 * bindings and user identity, each chosen for the running operating system.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementContext.LegacyLicense;
using Quabevia.Licensing.EntitlementContext.SystemInfo;

namespace Quabevia.Licensing.Client.Services
{
    public class ClientContextConfiguration
    {
        internal const string UseLegacyMachineBindingsConfigKey = "useLegacyMachineBindings";
        internal const string UseUserIdentityConfigKey = "useUserIdentity";
        internal const string UseActiveDirectoryConfigKey = "useActiveDirectory";
        internal const string ClientContextUserIdentifierConfigKey = "clientContextUserIdentifier";
        internal const string ClientContextMachineIdentifierConfigKey = "clientContextMachineIdentifier";

        private readonly Quabevia.Licensing.Client.Configuration.IServicesConfiguration m_ServicesConfiguration;

        /// <summary>
        /// Backing cache for MachineIdentifierKey; once it holds a value, whether set by the getter
        /// or the internal setter, the configuration is not read for this key again.
        /// </summary>
        internal string DefaultMachineIdentifierKey;

        public ClientContextConfiguration(Quabevia.Licensing.Client.Configuration.IServicesConfiguration configuration)
        {
            this.m_ServicesConfiguration = configuration;
        }

        public bool UseLegacyMachineBindings =>
            this.m_ServicesConfiguration.GetConfigurationOrDefault(UseLegacyMachineBindingsConfigKey, true);

        public bool UseUserIdentity =>
            this.m_ServicesConfiguration.GetConfigurationOrDefault(UseUserIdentityConfigKey, true);

        public bool UseActiveDirectory =>
            this.m_ServicesConfiguration.GetConfigurationOrDefault(UseActiveDirectoryConfigKey, false);

        /// <summary>
        /// Default for UserIdentifierKey. For example, with useActiveDirectory unset (default
        /// false) and no clientContextUserIdentifier, UserIdentifierKey returns "EnvironmentUser".
        /// </summary>
        string DefaultUserIdentifierKey => UseActiveDirectory
            ? "ActiveDirectoryUser"
            : "EnvironmentUser";

        public string UserIdentifierKey =>
            this.m_ServicesConfiguration.GetConfigurationOrDefault(ClientContextUserIdentifierConfigKey, DefaultUserIdentifierKey);

        public string MachineIdentifierKey
        {
            // The ??= reads configuration only while the cached field is null, so a configuration
            // change made after the first read is not seen.
            get => DefaultMachineIdentifierKey ??=
                this.m_ServicesConfiguration.GetConfigurationOrDefault(ClientContextMachineIdentifierConfigKey, "Legacy.MachineBinding5");
            internal set => DefaultMachineIdentifierKey = value;
        }
    }

    public static class ContextProviderFactory
    {
        public static IContextProvider CreateInstance(ILoggerFactory loggerFactory, ClientContextConfiguration clientContextConfiguration)
        {
            // Both arguments are checked before any provider is created, so a null argument yields
            // no partial composite.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            if (clientContextConfiguration == null)
            {
                throw new ArgumentNullException(nameof(clientContextConfiguration));
            }

            var log = loggerFactory.CreateLogger("ContextProviderFactory");

            // Child providers are added in a fixed order: system information, legacy bindings,
            // environment identity, then Active Directory identity.
            var compositeContextProvider = new CompositeContextProvider();

            // System information
            compositeContextProvider.ChildProviders.Add(new SystemInformationContextProvider());

            // Legacy machine bindings
            if (clientContextConfiguration.UseLegacyMachineBindings)
            {
                // Only added when useLegacyMachineBindings is true, which is also its default when
                // the key is absent.
                compositeContextProvider.ChildProviders.Add(CreateLegacyMachineBindingsContextProvider());
            }

            // User identity
            if (clientContextConfiguration.UseUserIdentity)
            {
                // Environment identity
                compositeContextProvider.ChildProviders.Add(new EnvironmentContextProvider(loggerFactory.CreateLogger<EnvironmentContextProvider>()));

                // Active Directory identity

                if (clientContextConfiguration.UseActiveDirectory)
                {
                    // Active Directory needs both useUserIdentity (default true) and
                    // useActiveDirectory (default false), and is only added on Windows.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // The Active Directory provider is wrapped with WithCaching before being
                        // added.
                        compositeContextProvider.ChildProviders.Add(new ActiveDirectoryUserIdentityContextProvider(loggerFactory.CreateLogger<ActiveDirectoryUserIdentityContextProvider>()).WithCaching());
                    }
                    else
                    {
                        // On other platforms the flag is only logged as a warning, and the
                        // composite is still returned without that provider.
                        log.LogWarning("Ignoring Active Directory context provider, not supported on the current platform");
                    }
                }
            }

            return compositeContextProvider;
        }

        private static IContextProvider CreateLegacyMachineBindingsContextProvider()
        {
            // Stays null unless the OS check below matches Windows, Linux or OSX; on any other
            // platform the provider is built with null.
            ILegacyMachineBindings machineBindings = null;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                machineBindings = new WindowsLegacyMachineBindings();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                machineBindings = new LinuxLegacyMachineBindings();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                machineBindings = new OSXLegacyMachineBindings();
            }

            return new LegacyMachineBindingsContextProvider(machineBindings);
        }
    }
}
