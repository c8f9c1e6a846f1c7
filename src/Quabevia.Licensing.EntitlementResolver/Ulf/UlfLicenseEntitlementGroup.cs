/*
 * Adapts a parsed ULF license into an entitlement group. The constructor copies the identity, path
 * and date fields, and derives entitlements, a product name, a machine-binding context, allowed
 * projects and whitelisted features from the license flags and entitlement entries. Every value is
 * computed once in the constructor and exposed through get-only properties, so a changed license
 * needs a new instance. The license type is fixed to ULF, and the validation error list starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    public class UlfLicenseEntitlementGroup : IEntitlementGroup, IContextBoundData
    {
        /// <summary>
        /// Holds the raw serial so that IdentifierEquals can match it; the constructor also gives
        /// Identifier the same value.
        /// </summary>
        private string m_IdentifierRaw;
        /// <summary>
        /// The namespace and type strings that CalcAllowedProjects and CalcWhitelistFeatures
        /// compare against entitlement entries, ignoring case.
        /// </summary>
        private static string QUABEVIA_NAMESPACE = "tj_editor";
        private static string QUABEVIA_ALLOWED_PROJECT_TYPE = "QUABEVIA_ALLOWED_PROJECT";
        private static string QUABEVIA_WHITELIST_FEATURE_TYPE = "QUABEVIA_WHITELIST_FEATURE";

        public UlfLicenseEntitlementGroup(UlfLicense license)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license");
            }

            m_IdentifierRaw = license.SerialRaw;
            Identifier = license.SerialRaw;
            IdentifierHash = license.SerialHash;
            Path = license.Path;
            LastUpdateTime = license.LastUpdateTime;
            Entitlements = BuildEntitlements(license);
            // For now always set as ULF license type 
            LicenseType = License.Xml.Schema.LicenseType.ULF;
            ProductName = ComputeProductName(license);
            ProductType = "QuabeviaEditor";
            FinalizeController = license.FinalizeController;
            ValidationErrors = new List<EntitlementGroupError>();
            RequiredContext = BuildRequiredContext(license);
            ValidFrom = license.StartDate;
            SubscriptionEndDate = license.StopDate;
            // ValidTo and SubscriptionEndDate both take the stop date, so the two always agree for
            // this group.
            ValidTo = license.StopDate;
            UpdateDate = license.UpdateDate;
            // A missing last activation date becomes DateTime.MaxValue, so the property is never
            // null here; UlfLicenseResolver.GetLastLicenseExpirationTime then returns MaxValue for
            // such a group.
            LastActivationDate = !license.LastActivationDate.HasValue ? DateTime.MaxValue : license.LastActivationDate.Value;
            AllowedProjects = CalcAllowedProjects(license);
            WhiteListFeatures = CalcWhitelistFeatures(license);
        }

        public string Identifier { get; }

        public bool IdentifierEquals(string otherIdentifier)
        {
            // Both fields hold the license serial, so this amounts to one equality check; a null
            // argument matches only when the serial is null.
            return otherIdentifier == Identifier || otherIdentifier == m_IdentifierRaw;
        }

        public string IdentifierHash { get; }
        public string Path { get; }
        public DateTime LastUpdateTime { get; }
        public IEnumerable<global::Quabevia.Licensing.EntitlementResolver.License.Entitlement> Entitlements { get; }
        public LicenseType? LicenseType { get; }
        public string ProductName { get; }
        public string ProductType { get; }
        public string FinalizeController { get; }
        public IList<EntitlementGroupError> ValidationErrors { get; }
        public IList<string> AllowedProjects { get; }
        public IList<string> WhiteListFeatures { get; }
        public IEnumerable<KeyValuePair<string, string>> RequiredContext { get; }
        public DateTime? ValidFrom { get; }
        public DateTime? ValidTo { get; }
        public DateTime? SubscriptionEndDate { get; }
        public DateTime? UpdateDate { get; }
        public DateTime? LastActivationDate { get; }

        public override string ToString()
        {
            return Identifier;
        }

        public bool IsUpdateDateExpired()
        {
            return false;
        }

        private static IDictionary<string, string> BuildRequiredContext(UlfLicense license)
        {
            var retval = new Dictionary<string, string>();

            // When NoHardwareCheck is set, the returned context is empty.
            if (!license.NoHardwareCheck)
            {
#pragma warning disable 618
                // Each binding slot is looked up by its enum value and added only when it is
                // present and non-empty. Keys 1, 2, 4 and 5 follow the slots CPU, MAC, HDD and
                // DEV, so a license with only CPU and HDD values yields Legacy.MachineBinding1 and
                // Legacy.MachineBinding4.
                if (license.MachineBindings.TryGetValue((int)MachineBindingFlags.Unity3dMachineSigCPU, out string mb1) &&
                    !string.IsNullOrEmpty(mb1))
                {
                    retval.Add("Legacy.MachineBinding1", mb1);
                }

                if (license.MachineBindings.TryGetValue((int)MachineBindingFlags.Unity3dMachineSigMAC, out string mb2) &&
                    !string.IsNullOrEmpty(mb2))
                {
                    retval.Add("Legacy.MachineBinding2", mb2);
                }

                if (license.MachineBindings.TryGetValue((int)MachineBindingFlags.Unity3dMachineSigHDD, out string mb4) &&
                    !string.IsNullOrEmpty(mb4))
                {
                    retval.Add("Legacy.MachineBinding4", mb4);
                }

                if (license.MachineBindings.TryGetValue((int)MachineBindingFlags.Unity3dMachineSigDEV, out string mb5) &&
                    !string.IsNullOrEmpty(mb5))
                {
                    retval.Add("Legacy.MachineBinding5", mb5);
                }
#pragma warning restore 618
            }

            return retval;
        }

        private static IEnumerable<global::Quabevia.Licensing.EntitlementResolver.License.Entitlement> BuildEntitlements(UlfLicense license)
        {
            // Features that map to the same entitlement are merged by the HashSet according to
            // Entitlement's equality.
            var entsToAdd = new HashSet<global::Quabevia.Licensing.EntitlementResolver.License.Entitlement>(
                UlfLicenseExtensions.ToEntitlements(license.GetLicenseFeatures()));
            if (license.StopDate.HasValue)
            {
                // Unity-like behaviour: to determine that a license is time-bound (e.g. subscription license), we can simply
                // check this entitlement's existance. When it's absent, it is not time-bound.
                entsToAdd.Add(new global::Quabevia.Licensing.EntitlementResolver.License.Entitlement("com.unity.editor.time-limited-license"));
            }

            return entsToAdd;
        }

        private static string ComputeProductName(UlfLicense license)
        {
            // The flags are checked in a fixed order and the first match wins, so a license
            // carrying both the personal and the trial flag gets the personal name.
            if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.UnityPersonalEdition))
            {
                return "Unity Personal";
            }
            else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.UnityEducationEdition))
            {
                return "Unity Education";
            }
            else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.UnityTrialEdition))
            {
                return "Unity Trial";
            }
            else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.Hmi_Android))
            {
                return "Hmi Android";
            }
            else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.Hmi_Linux))
            {
                return "Hmi Linux";
            }
            else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.Hmi_Qnx))
            {
                return "Hmi Qnx";
            }
            else
            {
                // This branch runs only when none of the six flags above is set. A plus tag
                // without a pro tag wins even over the pro edition flag, while a license with both
                // tags falls through to the flag check.
                bool isPlusLicense = license.UlfEntitlements.Any(element => element.Tag == "UnityPersonalPlus");
                bool isProLicense = license.UlfEntitlements.Any(element => element.Tag == "UnityPro");

                if (isPlusLicense && !isProLicense)
                {
                    return "Unity Plus";
                }
                else if (license.LicenseFlags.Contains((int)UlfLicenseFeatures.UnityProEdition))
                {
                    return "Unity Pro";
                }
            }

            // A combination that matches no branch yields an empty name rather than null.
            return string.Empty;
        }

        private static IList<string> CalcAllowedProjects(UlfLicense license)
        {
            var allowedProjects = new List<string>();
            foreach (var entitlement in license.UlfEntitlements)
            {
                // An entry counts only when both its type and its namespace match; its Tag is
                // added as the project name, and duplicate tags stay in the list.
                if (QUABEVIA_ALLOWED_PROJECT_TYPE.Equals(entitlement.Type, StringComparison.OrdinalIgnoreCase) &&
                    QUABEVIA_NAMESPACE.Equals(entitlement.Ns, StringComparison.OrdinalIgnoreCase))
                {
                    allowedProjects.Add(entitlement.Tag);
                }
            }
            return allowedProjects;
        }

        private static IList<string> CalcWhitelistFeatures(UlfLicense license)
        {
            var whitelistFeatures = new List<string>();
            foreach (var entitlement in license.UlfEntitlements)
            {
                // This uses the same matching as CalcAllowedProjects, but with the whitelist
                // feature type; the result may be empty and is never null.
                if (QUABEVIA_WHITELIST_FEATURE_TYPE.Equals(entitlement.Type, StringComparison.OrdinalIgnoreCase) &&
                    QUABEVIA_NAMESPACE.Equals(entitlement.Ns, StringComparison.OrdinalIgnoreCase))
                {
                    whitelistFeatures.Add(entitlement.Tag);
                }
            }
            return whitelistFeatures;
        }
    }
}
