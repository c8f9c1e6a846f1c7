/*
 * A resolver over entitlement groups lists all groups or only those valid in context. It also
 * reports paths, update and expiration times for a given entIds set, whitelisted features and
 * allowed projects.
 */
using System;
using System.Collections.Generic;

namespace Quabevia.Licensing.EntitlementResolver {
    public interface IResolver {
        bool HasEntitlementGroups();
        IEnumerable<IEntitlementGroup> GetAllEntitlementGroups();
        IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsValidInContext();
        IEnumerable<string> GetPath();
        DateTime GetLatestUpdateTime();
        DateTime GetLastLicenseExpirationTime(ISet<string> entIds);
        ISet<string> GetWhiteListFeatures();
        ISet<string> GetAllowedProjects();
    }
}
