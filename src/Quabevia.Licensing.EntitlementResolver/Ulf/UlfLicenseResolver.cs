/*
 * Resolves entitlements from at most one ULF license. Each query builds a fresh
 * UlfLicenseEntitlementGroup from the current License property, so there is always either no group
 * or one. The whitelist and allowed-project queries return new sets, which are empty when no
 * license is set. The time queries reduce over the groups' dates and fall back to MinValue or
 * MaxValue when nothing qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    public class UlfLicenseResolver : IResolver
    {
        /// <summary>
        /// License is settable, and no group is cached, so a replaced license shows up in the very
        /// next query.
        /// </summary>
        public UlfLicense License { get; set; }

        private readonly IContextValidator m_ContextValidator;

        public UlfLicenseResolver(UlfLicense license, IContextValidator contextValidator)
        {
            License = license;
            m_ContextValidator = contextValidator;
        }

        public bool HasEntitlementGroups()
        {
            return License != null;
        }

        public ISet<string> GetWhiteListFeatures()
        {
            if (License == null)
            {
                return new HashSet<string>();
            }

            var entitlementGroup = new UlfLicenseEntitlementGroup(License);
            if (entitlementGroup.WhiteListFeatures == null || entitlementGroup.WhiteListFeatures.Count == 0)
            {
                return new HashSet<string>();
            }

            return new HashSet<string>(entitlementGroup.WhiteListFeatures);
        }

        public ISet<string> GetAllowedProjects()
        {
            if (License == null)
            {
                return new HashSet<string>();
            }

            var entitlementGroup = new UlfLicenseEntitlementGroup(License);
            if (entitlementGroup.AllowedProjects == null || entitlementGroup.AllowedProjects.Count == 0)
            {
                return new HashSet<string>();
            }
            return new HashSet<string>(entitlementGroup.AllowedProjects);
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroups()
        {
            if (License == null)
            {
                yield break;
            }

            var entitlementGroup = new UlfLicenseEntitlementGroup(License);
            yield return entitlementGroup;
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsValidInContext()
        {
            // The filter is lazy; the context validator runs only when the result is enumerated.
            return GetAllEntitlementGroups().Where(eg => m_ContextValidator.IsValidInContext(eg, null));
        }

        public IEnumerable<string> GetPath()
        {
            // SkipWhile drops only leading items. With a single group, a null path is removed by
            // the first filter and an empty path by the second, so the result is either empty or
            // one non-empty path.
            return GetAllEntitlementGroups().Select(r => r.Path).SkipWhile(c => c == null).SkipWhile(c => c.Length == 0).Distinct();
        }

        public DateTime GetLatestUpdateTime()
        {
            // A MinValue time counts as unset; with no license, or an unset update time, the
            // method returns MinValue.
            var timeList = GetAllEntitlementGroups().Select(r => r.LastUpdateTime).SkipWhile(c => c == DateTime.MinValue);
            if (!timeList.Any())
            {
                return DateTime.MinValue;
            }

            return timeList.Max();
        }

        public DateTime GetLastLicenseExpirationTime(ISet<string> entIds)
        {
            // Only groups that are valid now and pass IsEntContains for entIds are counted. A
            // group whose activation date is X returns X, and when no group qualifies the result
            // is MaxValue.
            var validTimes = GetAllEntitlementGroups().Where(group => group.IsValidAt(DateTime.UtcNow) && group.IsEntContains(entIds)).Select(r =>
            {
                if (r.LastActivationDate.HasValue)
                {
                    return r.LastActivationDate.Value;
                }
                return DateTime.MaxValue;
            }).SkipWhile(c => c == DateTime.MinValue);

            if (!validTimes.Any())
            {
                return DateTime.MaxValue;
            }

            return validTimes.Min();
        }
    }
}
