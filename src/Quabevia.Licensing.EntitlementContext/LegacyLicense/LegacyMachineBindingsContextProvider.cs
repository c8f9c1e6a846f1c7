/*
 * Exposes four platform machine bindings as context values under fixed "Legacy.MachineBinding"
 * keys. FromRuntimeInfo picks the Windows, Linux or OSX bindings from the runtime flags. The
 * constructor reads all four bindings once, so later TryGetValue calls return stored strings and
 * never query the system again. A failure while reading is rethrown as ContextProviderException.
 * GetMachineId and GetMachineId2 read these keys to build their hashes.
 */
using System;
using System.Collections.Generic;
using Quabevia.Licensing.Platform;

namespace Quabevia.Licensing.EntitlementContext.LegacyLicense
{
    public class LegacyMachineBindingsContextProvider : IContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();

        public const string LegacyBinding1 = "Legacy.MachineBinding1";

        public const string LegacyBinding2 = "Legacy.MachineBinding2";

        public const string LegacyBinding4 = "Legacy.MachineBinding4";

        /// <summary>MAC address of the machine.</summary>
        public const string LegacyBinding5 = "Legacy.MachineBinding5";

        private readonly string m_LegacyBindingValue1;
        private readonly string m_LegacyBindingValue2;
        private readonly string m_LegacyBindingValue4;
        private readonly string m_LegacyBindingValue5;

        public static LegacyMachineBindingsContextProvider FromRuntimeInfo(IRuntimeInfo runtimeInfo)
        {
            if (runtimeInfo == null)
            {
                throw new ArgumentNullException(nameof(runtimeInfo));
            }

            // If none of IsWindows, IsLinux or IsOSX is true, this stays null and is passed to the
            // constructor, where reading from it throws and the exception is wrapped in
            // ContextProviderException.
            ILegacyMachineBindings legacyBindings = null;

            if (runtimeInfo.IsWindows)
            {
                legacyBindings = new WindowsLegacyMachineBindings();
            }
            else if (runtimeInfo.IsLinux)
            {
                legacyBindings = new LinuxLegacyMachineBindings();
            }
            else if (runtimeInfo.IsOSX)
            {
                legacyBindings = new OSXLegacyMachineBindings();
            }

            return new LegacyMachineBindingsContextProvider(legacyBindings);
        }

        public LegacyMachineBindingsContextProvider(ILegacyMachineBindings bindings)
        {
            try
            {
                // Values are read in the order 1, 2, 4, 5, and the first property that throws
                // stops the rest and fails the whole construction.
                m_LegacyBindingValue1 = bindings.MachineBinding1;
                m_LegacyBindingValue2 = bindings.MachineBinding2;
                m_LegacyBindingValue4 = bindings.MachineBinding4;
                m_LegacyBindingValue5 = bindings.MachineBinding5;
            }
            catch (Exception e)
            {
                throw new ContextProviderException("Failed to obtain machine bindings. Details: " + e.Message, e);
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                yield return LegacyBinding1;
                yield return LegacyBinding2;
                yield return LegacyBinding4;
                yield return LegacyBinding5;
            }
        }

        /// <summary>
        /// Each of the four keys returns true even when its stored value is null, as the Linux
        /// bindings give for 4 and 5; only other keys return false.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            switch (key)
            {
                case LegacyBinding1:
                    value = m_LegacyBindingValue1;
                    return true;
                case LegacyBinding2:
                    value = m_LegacyBindingValue2;
                    return true;
                case LegacyBinding4:
                    value = m_LegacyBindingValue4;
                    return true;
                case LegacyBinding5:
                    value = m_LegacyBindingValue5;
                    return true;
                default:
                    value = null;
                    return false;
            }
        }
    }
}
