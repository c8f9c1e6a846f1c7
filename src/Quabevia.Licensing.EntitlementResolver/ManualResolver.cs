/*
 * Keeps an in-memory list of entitlement groups and answers licensing queries by filtering and
 * merging them. Groups are added one at a time and removed only all together. Context filtering
 * runs on each enumeration of GetAllEntitlementGroupsValidInContext. The feature and project
 * queries also keep only groups valid at the current UTC time. The path, update-time and
 * expiration queries look at every group, whatever its context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.EntitlementResolver
{
    /// <summary>
    /// Determine entitlements from the content of the given entitlement groups
    /// </summary>
    public class ManualResolver : IResolver
    {
        private readonly IContextValidator m_ContextValidator;
        private readonly IList<IEntitlementGroup> m_EntitlementGroups = new List<IEntitlementGroup>();

        public ManualResolver(IContextValidator contextValidator)
        {
            m_ContextValidator = contextValidator;
        }

        /// <summary>
        /// Add an entitlement group
        /// </summary>
        /// <param name="entitlementGroup"></param>
        public void AddEntitlementGroup(IEntitlementGroup entitlementGroup)
        {
            m_EntitlementGroups.Add(entitlementGroup);
        }

        /// <summary>
        /// Indicates whether or not this entitlement resolver holds one or more entitlement groups. This returns the
        /// raw result of <see cref="AddEntitlementGroup"/> usage and doesn't take into account any other requirements
        /// (including validity of entitlement groups)
        /// </summary>
        /// <returns></returns>
        public bool HasEntitlementGroups()
        {
            return m_EntitlementGroups.Count != 0;
        }
        
        public ISet<string> GetWhiteListFeatures()
        {
            ISet<string> result = new HashSet<string>();
            // The filters run once per call, so a group whose time window has ended drops out on
            // the next call. The HashSet removes duplicates: groups with {A,B} and {B,C} give
            // {A,B,C}, and no valid groups give an empty set.
            foreach (var group in GetAllEntitlementGroupsValidInContext().Where(g => g.IsValidAt(DateTime.UtcNow)).ToList())
            {
                result.UnionWith(group.WhiteListFeatures);
            }
            return result;
        }

        public ISet<string> GetAllowedProjects()
        {
            ISet<string> result = new HashSet<string>();
            foreach (var group in GetAllEntitlementGroupsValidInContext().Where(g => g.IsValidAt(DateTime.UtcNow)).ToList())
            {
                result.UnionWith(group.AllowedProjects);
            }
            return result;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later adds and clears.
        /// </summary>
        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroups()
        {
            return m_EntitlementGroups;
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsValidInContext()
        {
            // The Where is lazy: each enumeration asks the validator again, passing null as the
            // second argument, and reflects the list as it is at that moment.
            return m_EntitlementGroups.Where(group => m_ContextValidator.IsValidInContext(group, null));
        }

        public void ClearEntitlementGroups()
        {
            m_EntitlementGroups.Clear();
        }

        public IEnumerable<string> GetPath()
        {
            // Null and empty paths are dropped and duplicates are removed, using ordinal string
            // equality.
            return GetAllEntitlementGroups().Select(r => r.Path).Where(c => !(c is null)).Where(c => c.Length != 0).Distinct();
        }

        public DateTime GetLatestUpdateTime()
        {
            // SkipWhile drops only leading MinValue entries. Later MinValue entries stay, but they
            // never win Max: for [Min, t1, Min, t2] the result is the larger of t1 and t2.
            var dt = GetAllEntitlementGroups().Select(r => r.LastUpdateTime).SkipWhile(c => c == DateTime.MinValue);
            return !dt.Any() ? DateTime.MinValue : dt.Max();
        }
        
        public DateTime GetLastLicenseExpirationTime(ISet<string> entIds)
        {
            var expirationDate = GetAllEntitlementGroups()
                .Where(group => group.IsValidAt(DateTime.UtcNow) && group.IsEntContains(entIds))
                .Select(r => r.LastActivationDate.HasValue ? r.LastActivationDate.Value : DateTime.MaxValue)
                .Where(c => c != DateTime.MinValue);
            // A group without LastActivationDate counts as MaxValue, and MinValue dates are
            // dropped. For dates t1 < t2 plus one unset date, the result is t1. With no matching
            // groups the result is MaxValue.
            return !expirationDate.Any() ? DateTime.MaxValue : expirationDate.Min();
        }
    }
}
