/*
 * Remembers which entitlement outcomes have already been reported, so each distinct outcome
 * becomes a grant item only once; the set only grows.
 */
using System.Collections.Generic;
using System.Linq;
using Quabevia.Licensing.Client.Analytics.AnalyticEvents;
using Quabevia.Licensing.Client.Audit;

namespace Quabevia.Licensing.Client.Analytics
{
    public class EntitlementGrantCache
    {
        public HashSet<string> m_CachedGrants = new();

        /// <summary>
        /// Evaluates the new grants in the license since the last audit and update the cache.
        /// Returns a new collection of new grant.
        /// </summary>
        public IList<EntitlementGrantEvent.GrantItem> GetNewGrantSinceLastAuditAndUpdateCache(IEnumerable<AuditItem> requestAudits)
        {
            var newGrants = new List<EntitlementGrantEvent.GrantItem>();

            foreach (AuditItem auditItem in requestAudits)
            {
                // Granted audits with no entitlement group are skipped and never cached; denied
                // audits are always considered.
                if (auditItem.Result && string.IsNullOrEmpty(auditItem.EntitlementGroupIdentifier))
                    continue;

                string key = EntitlementGrantCache.MakeKey(auditItem);

                if (!m_CachedGrants.Contains(key))
                {
                    newGrants.Add(new (auditItem));
                    m_CachedGrants.Add(key);
                }
            }

            return newGrants;
        }

        static string MakeKey(AuditItem auditItem)
        {
            // The key combines identifier and outcome, e.g. "pro:True" and "pro:False", so a later
            // denial of an already granted entitlement is still reported once.
            return $"{auditItem.EntitlementIdentifier}:{auditItem.Result}";
        }
    }
}
