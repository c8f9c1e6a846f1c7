using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.Client.Analytics;
using Quabevia.Licensing.Client.Configuration.PathProviders;
using Quabevia.Licensing.Client.Extensions;
using Quabevia.Licensing.Client.Services.Helpers;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.License;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services
{
    /// <summary>
    /// Holds the resolver built from the licence files on this machine.
    /// <para>UpdateResolver(licenseFiles, resolver): with a resolver, that resolver is used as it
    /// is. Otherwise the files (when none are given, those PathProviderUtility finds under
    /// QuabeviaPaths.LicensePaths) are read through LicenseFilesMapper; each XML licence must pass
    /// every filter added with AddLicenseFilter; the XML licences left go through
    /// QuabeviaLicenseResolver (duplicates, revocations) and the ULF through UlfLicenseResolver,
    /// and their groups make up Resolver (a ManualResolver). Each of those groups gets its
    /// validation errors from IContextValidator.ComputeValidationErrors; such a group stays in
    /// Resolver, whose "valid in context" queries and IsValidAt filter it.</para>
    /// <para>GetAllEntitlementGroupsDetails() gives Resolver's groups followed by every group that
    /// was not let in, each with a non-empty ValidationErrors: duplicated or revoked groups, the
    /// groups of a licence refused by a filter (the filter's EntitlementGroupError when it returns
    /// a failed Result&lt;EntitlementGroupError&gt;, else Unknown), and one
    /// RefusedLicenseFileEntitlementGroup per file that could not be read or verified (Invalid or
    /// InvalidFile).</para>
    /// <para>After each successful update the details are compared with the previous ones
    /// (EntitlementGroupExtensions.Diff; the first update reports FirstLoad), an
    /// EntitlementGroupLoaded analytics event is sent per changed group, and OnResolverChanged is
    /// raised with the changes when there are any. A refused file is not a failure: the result
    /// fails only when building the resolver throws, and then Resolver and the details stay as
    /// they were. Resolver is never null (empty before the first update). Updates are
    /// serialized.</para>
    /// </summary>
    public class EntitlementResolverProvider : IEntitlementResolverProvider
    {
        private readonly ILogger<EntitlementResolverProvider> m_Logger;
        private readonly ILoggerFactory m_LoggerFactory;
        private readonly LicenseFilesMapper m_LicenseFilesMapper;
        private readonly IContextValidator m_ContextValidator;
        private readonly List<Func<QuabeviaLicense, Result>> m_LicenseFilters = new();
        private readonly object m_UpdateLock = new();
        private IList<IEntitlementGroup> m_EntitlementGroupsDetails;

        public EntitlementResolverProvider(ILogger<EntitlementResolverProvider> logger, ILoggerFactory loggerFactory, LicenseFilesMapper licenseFilesMapper, IContextValidator contextValidator)
        {
            m_Logger = logger;
            m_LoggerFactory = loggerFactory;
            m_LicenseFilesMapper = licenseFilesMapper;
            m_ContextValidator = contextValidator;
            Resolver = new ManualResolver(contextValidator);
        }

        public IResolver Resolver { get; private set; }

        public event Action<IList<EntitlementGroupChangeDetails>> OnResolverChanged;

        public void AddLicenseFilter(Func<QuabeviaLicense, Result> filter)
        {
            lock (m_UpdateLock)
            {
                m_LicenseFilters.Add(filter);
            }
        }

        public IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsDetails() =>
            m_EntitlementGroupsDetails ?? Enumerable.Empty<IEntitlementGroup>();

        public Result UpdateResolver(IEnumerable<string> licenseFiles = null, IResolver resolver = null)
        {
            lock (m_UpdateLock)
            {
                List<EntitlementGroupChangeDetails> changes;
                try
                {
                    var refusedGroups = new List<IEntitlementGroup>();
                    var newResolver = resolver ?? BuildResolver(licenseFiles?.Any() == true ? licenseFiles : PathProviderUtility.DefaultLicenseFilePaths, refusedGroups);
                    var groups = newResolver.GetAllEntitlementGroups().ToList();
                    foreach (var group in groups)
                    {
                        m_ContextValidator.ComputeValidationErrors(group);
                    }

                    var details = groups.Concat(refusedGroups).ToList();
                    changes = details.Diff(m_EntitlementGroupsDetails).ToList();
                    Resolver = newResolver;
                    m_EntitlementGroupsDetails = details;
                }
                catch (Exception e)
                {
                    m_Logger.LogError(e, "Could not update the entitlement resolver");
                    return Result.Fail(e.Message);
                }

                foreach (var change in changes)
                {
                    foreach (var group in change.EntitlementGroups.Where(g => g.Path != null))
                    {
                        LicensingClientAnalytics.SendEntitlementGroupLoadedEvent(group, change.ChangeReason);
                    }
                }

                if (changes.Any())
                {
                    OnResolverChanged?.Invoke(changes);
                }

                return Result.Ok();
            }
        }

        private IResolver BuildResolver(IEnumerable<string> licenseFiles, List<IEntitlementGroup> refusedGroups)
        {
            var mapped = m_LicenseFilesMapper.MapLicenseFilesToResult(licenseFiles);
            refusedGroups.AddRange(mapped.NotMappedLicenses.Select(file => new RefusedLicenseFileEntitlementGroup(file.Key, file.Value)));

            var licenses = new List<QuabeviaLicense>();
            foreach (var license in mapped.Licenses)
            {
                var refusal = m_LicenseFilters.Select(filter => filter(license)).FirstOrDefault(result => !result.Success);
                if (refusal == null)
                {
                    licenses.Add(license);
                    continue;
                }

                m_Logger.LogWarning("License {Path} was filtered out: {Error}", license.Path, refusal.Error);
                var error = refusal is Result<EntitlementGroupError> withError ? withError.Value : EntitlementGroupError.Unknown;
                foreach (var group in license.EntitlementGroups)
                {
                    group.ValidationErrors.Add(error);
                    refusedGroups.Add(group);
                }
            }

            var licenseResolver = new QuabeviaLicenseResolver(m_LoggerFactory.CreateLogger<QuabeviaLicenseResolver>(), licenses, m_ContextValidator);
            refusedGroups.AddRange(licenseResolver.FilteredOutEntitlementGroups);

            var resolver = new ManualResolver(m_ContextValidator);
            foreach (var group in licenseResolver.GetAllEntitlementGroups()
                         .Concat(new UlfLicenseResolver(mapped.UlfLicense, m_ContextValidator).GetAllEntitlementGroups()))
            {
                resolver.AddEntitlementGroup(group);
            }

            return resolver;
        }

        public void Dispose()
        {
            OnResolverChanged = null;
        }
    }
}
