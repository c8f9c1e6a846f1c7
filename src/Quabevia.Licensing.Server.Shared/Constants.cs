/*
 * Holds the constants that the licensing server and its clients share: a clock-skew limit and a
 * tree of route strings grouped by area. Most areas give full route constants that start with a
 * version prefix, plus a Parts class that holds a Base path and relative endpoint fragments.
 * Joining Base, a slash and a fragment yields the matching full route. A template marks a
 * parameter as a name in braces, and ResolveRoute fills one placeholder per call by plain text
 * replacement, so a route with several parameters needs one call for each.
 */
using System;

namespace Quabevia.Licensing.Server.Shared
{
    public struct Constants
    {
        /// <summary>
        /// Five minutes (0 h, 5 min, 0 s); the getter-only property is set once by its initializer
        /// and cannot be reassigned.
        /// </summary>
        public static TimeSpan ServerTimeOutOfSyncLimit { get; } = new TimeSpan(0, 5, 0);
    }

    /// <summary>
    /// Provides the strongly typed routes to be accessible by the server and the client.
    /// 
    /// This way the client can be fully decoupled from the server implementation.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Every full route constant in Routes starts with one of these prefixes; the relative
        /// endpoint fragments in the Parts classes do not.
        /// </summary>
        public const string V1Version = "/v1";
        public const string V2Version = "/v2";
        public const string Status = "/v1/status";

        /// <summary>
        /// Resolves the route given and the route parameter name
        /// </summary>
        /// <param name="route">The route that has the given parameter</param>
        /// <param name="routeParam">The parameter name</param>
        /// <param name="routeValue">The value to fill the route with</param>
        /// <returns>The route with the seed route value</returns>
        public static string ResolveRoute(string route, string routeParam, object routeValue)
        {
            // Wraps routeParam in braces, replaces every occurrence in route with the text of
            // routeValue, then trims trailing slashes. Example:
            // ResolveRoute(License.FloatingLease, License.Params.LeaseToken, "abc") gives
            // "/v1/license/floating/abc". With a null routeValue the placeholder is removed,
            // leaving "/v1/license/floating/", which the trim turns into "/v1/license/floating". A
            // blank routeParam becomes an empty search string, on which String.Replace throws
            // ArgumentException. A null route throws NullReferenceException. A name absent from
            // route leaves it unchanged apart from the trim.
            return route.Replace(ToRouteParameter(routeParam), routeValue?.ToString()).TrimEnd('/');
        }

        /// <summary>
        /// Private extension method, callable only inside Routes; it turns "leaseToken" into
        /// "{leaseToken}", the placeholder form the templates below use.
        /// </summary>
        private static string ToRouteParameter(this string parameter)
        {
            if (!string.IsNullOrWhiteSpace(parameter))
            {
                return "{" + parameter + "}";
            }

            // Null, empty or whitespace names map to an empty string, not "{}".
            return string.Empty;
        }

        /// <summary>
        /// Provides the routes used to retrieve a session
        /// </summary>
        public static class Activation
        {
            /// <summary>
            /// Activation.Parts has only a Base, so these two routes have no fragment constants.
            /// </summary>
            public const string Session = "/v1/activation/session";
            public const string License = "/v1/activation/entitlements/license";

            public static class Parts
            {
                public const string Base = "/v1/activation";
            }
        }

        /// <summary>
        /// Provides the routes for the administration endpoint
        /// </summary>
        public static class Admin
        {
            public const string AdminStatus = "/v1/admin/status";

            /// <summary>
            /// The endpoint method to pass the body of the requests, containing the machine blocks.
            /// </summary>
            public const string AdminBlockMachine = "/v1/admin/block/machines";

            /// <summary>
            /// The get machine block endpoint.
            /// </summary>
            public const string AdminBlockMachineEndpoint = "/v1/admin/block/machines/{" + Params.BlockMachineId + "}";

            /// <summary>
            /// The endpoint method to pass the body of the requests, containing the IP blocks.
            /// </summary>
            public const string AdminBlockIp = "/v1/admin/block/ips";

            /// <summary>
            /// The get IP block endpoint.
            /// </summary>
            public const string AdminBlockIpEndpoint = "/v1/admin/block/ips/{" + Params.IpId + "}";

            public static class Toolsets
            {
                public const string ToolsetsBase = "/v1/admin/toolsets";
                /// <summary>
                /// Despite its name this is the full route template, not the parameter name; inside
                /// Toolsets, Params resolves to Toolsets.Params, so the placeholder is {toolsetId}.
                /// </summary>
                public const string ToolsetId = "/v1/admin/toolsets/{" + Params.ToolsetId + "}";

                public static class Params
                {
                    public const string ToolsetId = "toolsetId";
                }

                public static class Parts
                {
                    public const string Base = "/v1/admin/toolsets";

                    /// <summary>
                    /// Joined to Parts.Base with a slash, this fragment equals the full ToolsetId
                    /// route.
                    /// </summary>
                    public const string ToolsetIdEndpoint = "{" + Params.ToolsetId + "}";
                }
            }

            public static class AuditReport
            {
                public const string EntitlementsUsage = "/v1/admin/audit/usage/license/entitlements";

                /// <summary>
                /// This route ends in a slash, as do LicenseUsage and the matching fragments;
                /// passing any of them through ResolveRoute would drop that slash.
                /// </summary>
                public const string FloatingLicenseUsage = "/v1/admin/audit/usage/license/floating/";

                public const string LicenseUsage = "/v1/admin/audit/usage/license/";

                public static class Parts
                {
                    public const string Base = "/v1/admin/audit";

                    public const string EntitlementsUsageEndpoint = "usage/license/entitlements";

                    public const string FloatingUsageEndpoint = "usage/license/floating/";

                    public const string LicenseUsageEndpoint = "usage/license/";
                }

                public static class QueryParams
                {
                    public const string LeaseType = "leaseType";
                }
            }

            public static class LeaseManagement
            {
                public const string ListActiveLeases = "/v1/admin/lease";

                /// <summary>
                /// The placeholder is spelled out literally, but its text matches
                /// Params.LeaseToken, so ResolveRoute fills it with that name.
                /// </summary>
                public const string RevokeActiveLease = "/v1/admin/lease/{leaseToken}";

                public static class Params
                {
                    public const string LeaseToken = "leaseToken";

                    public const string LeaseTypes = "leaseTypes";
                }

                public static class Parts
                {
                    public const string Base = "/v1/admin/lease";
                }
            }

            /// <summary>
            /// Supplies the placeholder names for the Admin block templates above; Toolsets and
            /// LeaseManagement declare their own Params classes.
            /// </summary>
            public static class Params
            {
                public const string IpId = "ipId";

                public const string BlockMachineId = "blockMachineId";
            }
        }

        /// <summary>
        /// provides routes for the audit endpooint
        /// </summary>
        public static class Audit
        {
            public const string Entitlements = "/v1/audit/entitlements";

            public static class Parts
            {
                public const string Base = "/v1/audit";

                public const string EntitlementsEndpoint = "entitlements";
            }
        }

        public static class License
        {
            public const string Floating = "/v1/license/floating";

            public const string FloatingLease = "/v1/license/floating/{" + Params.LeaseToken + "}";

            public const string Borrow = "/v1/license/borrow";

            public const string BorrowLease = "/v1/license/borrow/{" + Params.LeaseToken + "}";

            public const string Assigned = "/v1/license/assigned";

            /// <summary>
            /// The only version-2 route; its fragment SyncEndpoint pairs with Parts.BaseV2, not
            /// Parts.Base.
            /// </summary>
            public const string SyncV2 = "/v2/license/sync";

            public const string Server = "/v1/license/server";

            /// <summary>
            /// Query-string names; none of them appears in braces in any License route template.
            /// </summary>
            public static class QueryParams
            {
                public const string ToolSet = "toolset";

                public const string ValidForDays = "days";

                public const string ProductType = "productType";
            }
            
            public static class Params
            {
                public const string LeaseToken = "leaseToken";
            }

            public static class Parts
            {
                public const string Base = "/v1/license";

                public const string BaseV2 = "/v2/license";

                public const string FloatingEndpoint = "floating";

                public const string FloatingLeaseEndpoint = "floating/{" + Params.LeaseToken + "}";

                public const string BorrowEndpoint = "borrow";

                public const string BorrowLeaseEndpoint = "borrow/{" + Params.LeaseToken + "}";

                public const string AssignedEndpoint = "assigned";

                public const string SyncEndpoint = "sync";

                public const string ServerEndpoint = "server";
            }
        }

        /// <summary>
        /// Provides the report endpoints routes.
        /// </summary>
        public static class Report
        {
            public const string FloatingUsage = "/v1/report/usage/license/floating";

            public const string AssignedUsage = "/v1/report/usage/license/assigned";

            public const string ProductName = "/v1/report/usage/products";

            public static class Parts
            {
                public const string Base = "/v1/report";

                public const string FloatingUsageEndpoint = "usage/license/floating";

                public const string AssignedUsageEndpoint = "usage/license/assigned";

                public const string ProductNameEndpoint = "usage/products";
            }
        }
    }
}
