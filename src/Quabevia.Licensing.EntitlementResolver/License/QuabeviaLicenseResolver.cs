/*
 * Builds the list of usable entitlement groups from parsed licenses and answers queries over it.
 * The constructor first gathers revocation ids, then collapses groups that share an identifier,
 * then drops revoked groups. Each group set aside by the duplicate or revocation checks gets an
 * error in ValidationErrors and is added to FilteredOutEntitlementGroups. The feature and project
 * queries also keep only groups that the context validator accepts and that are valid at the
 * current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Quabevia.Licensing.EntitlementResolver.License
{
    public class QuabeviaLicenseResolver : IResolver
    {
        private readonly List<IEntitlementGroup> m_EntitlementGroups;
        private readonly IContextValidator m_ContextValidator;
        private readonly ILogger<QuabeviaLicenseResolver> m_Logger;
        /// <summary>
        /// Filled during construction by both the duplicate filter and the revocation filter.
        /// </summary>
        private List<IEntitlementGroup> m_FilteredOutEntitlementGroups { get; } = new();

        public IReadOnlyCollection<IEntitlementGroup> FilteredOutEntitlementGroups => m_FilteredOutEntitlementGroups;

        internal QuabeviaLicenseResolver(IList<QuabeviaLicense> licenses, IContextValidator contextValidator) : this(NullLogger<QuabeviaLicenseResolver>.Instance, licenses, contextValidator) { }

        public QuabeviaLicenseResolver(ILogger<QuabeviaLicenseResolver> logger, IList<QuabeviaLicense> licenses, IContextValidator contextValidator)
        {
            m_Logger = logger;
            // The paths are used only in log messages.
            var licensePaths = licenses.Select(x => x.Path).ToArray();
            var revocations = FilterDuplicateRevocations(licenses, licensePaths);
            var entitlementGroups = FilterDuplicateEntitlementGroupIds(licenses, licensePaths);

            // FilterRevokedEntitlementGroups is a lazy iterator, so ToList runs it here and
            // revoked groups are recorded before the constructor returns.
            m_EntitlementGroups = FilterRevokedEntitlementGroups(entitlementGroups, revocations).ToList();
            m_ContextValidator = contextValidator;
        }

        /// <summary>
        /// Removing a matched id means each revocation matches at most one group. Identifiers in
        /// the dictionary are already unique, so no group is missed this way.
        /// </summary>
        private IEnumerable<IEntitlementGroup> FilterRevokedEntitlementGroups(Dictionary<string, QuabeviaLicenseEntitlementGroup> entitlementGroups, HashSet<string> revocations)
        {
            foreach (var entitlementGroup in entitlementGroups.Values)
            {
                if (revocations.Remove(entitlementGroup.Identifier))
                {
                    entitlementGroup.ValidationErrors.Add(EntitlementGroupError.RevokedEntitlementGroup);
                    m_FilteredOutEntitlementGroups.Add(entitlementGroup);
                    continue;
                }

                yield return entitlementGroup;
            }
        }

        /// <summary>
        /// Keeps the first group seen for each identifier, in license order. A later group with
        /// identical content is marked as a duplicate and filtered out, and the first one stays. A
        /// later group with different content is also filtered out, and the identifier is removed
        /// from the result.
        /// </summary>
        private Dictionary<string, QuabeviaLicenseEntitlementGroup> FilterDuplicateEntitlementGroupIds(IEnumerable<QuabeviaLicense> licenses, string[] licensePaths)
        {
            var entitlementGroups = licenses
                .SelectMany(x => x.EntitlementGroups)
                .Select(x => new KeyValuePair<string, QuabeviaLicenseEntitlementGroup>(x.Identifier, x));

            var invalidDuplicatedGroups = new HashSet<string>();
            var validDuplicatedGroups = new HashSet<string>();

            var result = new Dictionary<string, QuabeviaLicenseEntitlementGroup>();

            foreach (var (id, group) in entitlementGroups)
            {
                if (result.TryGetValue(id, out var entitlementGroup))
                {
                    if (!group.Equals(entitlementGroup))
                    {
                        invalidDuplicatedGroups.Add(id);
                        group.ValidationErrors.Add(EntitlementGroupError.DuplicateEntitlementGroup);
                        m_FilteredOutEntitlementGroups.Add(group);
                        result.Remove(id);
                    }
                    else
                    {
                        validDuplicatedGroups.Add(id);
                        group.ValidationErrors.Add(EntitlementGroupError.DuplicateEntitlementGroup);
                        m_FilteredOutEntitlementGroups.Add(group);
                    }

                    continue;
                }

                result.Add(id, group);
            }

            // Ids with conflicting content are logged as an error and identical duplicates only as
            // a warning, each with every license path.
            if (invalidDuplicatedGroups.Any())
                m_Logger.LogError(
                    "Ignoring duplicated entitlement group ids with different contents. Found invalid duplicates: [{InvalidDuplicateGroups}] while parsing licenses located at: [{LicensePaths}]",
                    string.Join(", ", invalidDuplicatedGroups.ToArray()), string.Join(", ", licensePaths));


            if (validDuplicatedGroups.Any())
                m_Logger.LogWarning(
                    "Selecting one of the identical duplicated entitlement group ids. Found valid duplicates: [{ValidDuplicatedGroups}] while parsing licenses located at: [{LicensePaths}]",
                    string.Join(", ", validDuplicatedGroups.ToArray()), string.Join(", ", licensePaths));

            return result;
        }

        /// <summary>
        /// Collects each distinct revocation id across all licenses; ids seen more than once are
        /// only logged. For example, ids A, B, A return {A, B} and log A.
        /// </summary>
        private HashSet<string> FilterDuplicateRevocations(IEnumerable<QuabeviaLicense> licenses, string[] licensePaths)
        {
            var seen = new HashSet<string>();
            var duplicated = new HashSet<string>();

            foreach (var revocationId in licenses.SelectMany(x => x.Revocations).Select(x => x.RevocationId))
            {
                // Add returns false only when the id was already seen, so a repeated id is
                // recorded once and later repeats are skipped.
                if (duplicated.Contains(revocationId) || seen.Add(revocationId)) continue;
                duplicated.Add(revocationId);
            }

            if (duplicated.Any())
                m_Logger.LogInformation("Duplicated revocation(s) encountered: [{DuplicatedRevocations}] while parsing licenses located at: [{LicensePaths}]",
                    string.Join(", ", duplicated.ToArray()), string.Join(", ", licensePaths));

            return new HashSet<string>(seen);
        }

        public bool HasEntitlementGroups()
        {
            return m_EntitlementGroups.Count != 0;
        }

        /// <summary>
        /// Returns the union of the whitelist features of every group valid in context and at the
        /// current UTC time. A feature shared by several groups appears once.
        /// </summary>
        public ISet<string> GetWhiteListFeatures()
        {
            // One timestamp is taken so that every group is judged at the same instant.
            var currentTime = DateTime.UtcNow;
            var groups = GetAllEntitlementGroupsValidInContext().Where(group => group.IsValidAt(currentTime));
            if (groups == null)
                return new HashSet<string>();
            ISet<string> features = new HashSet<string>();
            foreach (var group in groups)
            {
                features.UnionWith(group.WhiteListFeatures);
            }
            return features;
        }

        /// <summary>
        /// Applies the same filtering as GetWhiteListFeatures, but to AllowedProjects.
        /// </summary>
        public ISet<string> GetAllowedProjects()
        {
            var currentTime = DateTime.UtcNow;
            var groups = GetAllEntitlementGroupsValidInContext().Where(group => group.IsValidAt(currentTime));
            if (groups == null)
                return new HashSet<string>();
            ISet<string> projects = new HashSet<string>();
            foreach (var group in groups)
            {
                projects.UnionWith(group.AllowedProjects);
            }
            return projects;
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroups()
        {
            return m_EntitlementGroups;
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsValidInContext()
        {
            // The result is deferred, so the validator runs again each time it is enumerated.
            return GetAllEntitlementGroups().Where(eg => m_ContextValidator.IsValidInContext(eg));
        }

        public IEnumerable<string> GetPath()
        {
            return GetAllEntitlementGroups()
                    .Select(r => r.Path)
                    .SkipWhile(c => c == null)
                    .SkipWhile(c => c.Length == 0)
                    .Distinct();
        }

        public DateTime GetLatestUpdateTime()
        {
            var result = GetAllEntitlementGroups()
                    .Select(r => r.LastUpdateTime)
                    .SkipWhile(c => c == DateTime.MinValue);
            // Max throws on an empty sequence, so MinValue is returned when no time is left.
            if (!result.Any())
                return DateTime.MinValue;
            return result.Max();
        }
        /// <summary>
        /// Among groups valid now whose IsEntContains(entIds) is true, returns the smallest
        /// LastActivationDate. A group whose value is null counts as MaxValue.
        /// </summary>
        public DateTime GetLastLicenseExpirationTime(ISet<string> entIds)
        {
            var result = GetAllEntitlementGroups()
                .Where(group => group.IsValidAt(DateTime.UtcNow) && group.IsEntContains(entIds))
                .Select(r => r.LastActivationDate.HasValue ? r.LastActivationDate.Value : DateTime.MaxValue)
                .SkipWhile(c => c == DateTime.MinValue);
            // Min throws on an empty sequence, so MaxValue is returned when no group matches.
            if (!result.Any())
                return DateTime.MaxValue;
            return result.Min();
        }
    }
}
