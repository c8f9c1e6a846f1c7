/*
 * Helpers that turn a ULF license's integer flags into defined feature values, and those features
 * into entitlements. One path goes through the license's FeatureMap and another through the
 * EntitlementMapping attributes on the enum members. A lenient parser also reads dates from string
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License;
using Entitlement = Quabevia.Licensing.EntitlementResolver.License.Entitlement;

namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    public static class UlfLicenseExtensions
    {
        public static IEnumerable<UlfLicenseFeatures> GetLicenseFeatures(this UlfLicense license)
        {
            // Flags with no defined UlfLicenseFeatures member are dropped, so unknown integers
            // never reach ToEntitlements.
            return (from i in license.LicenseFlags where Enum.IsDefined(typeof(UlfLicenseFeatures), i) select i).Cast<UlfLicenseFeatures>();
        }

        /// <summary>
        /// The method is lazy: nothing runs until the result is enumerated, and features missing
        /// from FeatureMap add nothing.
        /// </summary>
        public static IEnumerable<Entitlement> ToEntitlements(this IEnumerable<UlfLicenseFeatures> features)
        {
            foreach (var feature in features)
            {
                if (UlfLicense.FeatureMap.TryGetValue(feature, out var ents))
                {
                    foreach (var ent in ents)
                    {
                        yield return new Entitlement(ent);
                    }
                }
            }
        }

        public static ISet<string> ToEntitlements(this UlfLicenseFeatures feature)
        {
            // The enum member is found by name through reflection, and the names of its mapping
            // attributes are collected. First throws for a value with no named member; an
            // undefined value's ToString gives a number, which matches no member name.
            var member = typeof(UlfLicenseFeatures).GetMembers().First(mi => mi.Name == feature.ToString());
            var attrs = (EntitlementMappingAttribute[])Attribute.GetCustomAttributes(member, typeof(EntitlementMappingAttribute));
            return new HashSet<string>(attrs.Select(attr => attr.EntitlementName));
        }

        public static DateTime? ParseDate(this StringValue stringValue)
        {
            var value = stringValue?.Value;

            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // TryParse uses the current culture, and the result is relabeled as UTC without
            // shifting the clock value; blank or unparsable text returns null.
            if (DateTime.TryParse(value, out var time))
            {
                return DateTime.SpecifyKind(time, DateTimeKind.Utc);
            }

            return null;
        }
    }
}
