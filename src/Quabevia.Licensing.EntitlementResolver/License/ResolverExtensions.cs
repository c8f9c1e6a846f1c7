using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Entitlement = Quabevia.Licensing.EntitlementResolver.License.Entitlement;

namespace Quabevia.Licensing.EntitlementResolver.License
{
	public static class ResolverExtensions
	{
		/// <summary>
		/// Lookups are exact and case-sensitive because the set uses the default string comparer; a
		/// wildcard or differently cased identifier is not recognised.
		/// </summary>
		private static readonly ISet<string> k_EditorEntitlements = new HashSet<string>()
        {
	        "com.unity.editor",
			"com.unity.editor.ui",
			"com.unity.editor.headless",
			"com.unity.editor.cluster",
			"com.unity.editor.dark-skin",
			"com.unity.editor.disable-editor-analytics",
			"com.unity.editor.disable-splash-screen",
			"com.unity.editor.legacy.embedded",
			"com.unity.editor.legacy.pro",
			"com.unity.editor.legacy.team-license",
			"com.unity.editor.platforms.android",
			"com.unity.editor.platforms.android.pro",
			"com.unity.editor.platforms.ios",
			"com.unity.editor.platforms.ios.pro",
			"com.unity.editor.platforms.nintendo3ds",
			"com.unity.editor.platforms.ps4",
			"com.unity.editor.platforms.uwp",
			"com.unity.editor.platforms.uwp.pro",
			"com.unity.editor.platforms.vita",
			"com.unity.editor.platforms.pzazz",
			"com.unity.editor.platforms.xboxone",
			"com.unity.editor.platforms.hmiandroid",
			"com.unity.editor.platforms.hmiqnx",
			"com.unity.editor.platforms.hmilinux",
			"com.unity.editor.platforms.openharmony",
			"com.unity.editor.watermarks.disable",
			"com.unity.editor.watermarks.edu",
			"com.unity.editor.watermarks.prototyping",
			"com.unity.editor.watermarks.trial",
			"com.unity.editor.time-limited-license",
			"com.unity.editor.allow-mix-usage",
			"com.unity.editor.platforms.armlinux",
			"com.unity.editor.unity.compliant",
			"com.unity.editor.platforms.minigame",
			"com.unity.editor.watermarks.forcedisable",
			"com.unity.editor.guid.encryption",
			"com.unity.editor.platforms.armlinux.dedicatedserver",
			"com.unity.editor.open-harmony.analytics.disabled",
			"com.unity.editor.mini-game.analytics.disabled",
			"com.unity.editor.android.analytics.enable",
			"com.unity.editor.ios.analytics.enable",
			"com.unity.editor.last.activation.date",
			"com.unity.editor.minigame.subplatform.douyin",
			"com.unity.editor.minigame.subplatform.kuaishou",
			"com.unity.editor.minigame.subplatform.minihost",
			"com.unity.editor.minigame.subplatform.taptap",
			"com.unity.editor.minigame.subplatform.wechat",
			"com.unity.editor.minigame.subplatform.xiaomi",
			"com.unity.editor.minigame.subplatform.metaapp233",
			"com.unity.editor.unity.expiration.2d",
			"com.unity.editor.unity.expiration.7d",
			"com.unity.editor.minigame.subplatform.wechat.watermark.disable",
			"com.unity.editor.minigame.subplatform.minihost.watermark.disable",
			"com.unity.editor.minigame.subplatform.taptap.watermark.disable",
			"com.unity.editor.minigame.subplatform.douyin.watermark.disable",
			"com.unity.editor.minigame.subplatform.kuaishou.watermark.disable",
			"com.unity.editor.minigame.subplatform.xiaomi.watermark.disable",
			"com.unity.editor.minigame.subplatform.metaapp233.watermark.disable",
			"com.unity.editor.playableads.watermark",
			"com.unity.editor.platforms.switch1",
			"com.unity.editor.platforms.switch2"
        };

        private static readonly ISet<string> k_ArtEngineEntitlements = new HashSet<string>()
        {
        	"com.unity.artengine.editor.ui", 
        	"com.unity.artengine.editor.trial", 
        	"com.unity.artengine.editor.batch", 
        	"com.unity.artengine.editor.offline",
        };
        
		private static readonly ISet<string> k_IndustrialEntitlements = new HashSet<string>()
		{
			"cn.quabevia.assetmanager",
			"cn.quabevia.cadscenario",
			"cn.quabevia.cadstudio",
			"cn.quabevia.umt",
			"cn.quabevia.cadtoolkit",
			"cn.quabevia.livelink.connector",
			"cn.quabevia.cloudrendering",
			"cn.quabevia.hmirp",
		};


		/// <summary>
		/// Resolve the active entitlements for each product from the most active entitlement groups going downward.
		/// This will include any entitlements within each product support line, meaning if there is a Pro entitlement
		/// it will also include the Plus and Personal, Cloud,etc. entitlements.
		/// </summary>
		/// <param name="resolver">resolver containing the groups in its context</param>
		/// <param name="entitlements">specific entitlements to look for</param>
		/// <returns>collection of entitlements</returns>
		public static IReadOnlyCollection<Entitlement> FindActiveEntitlements(this IResolver resolver, params string[] entitlements)
		{
			// Groups are searched in the order the resolver yields them. Once an identifier is
			// found in one group it leaves the search, so later groups never supply another copy
			// of it.
			var resultSet = new HashSet<Entitlement>();
			// An empty request makes the first active group return all its entitlements while
			// nothing remains to remove, so the loop stops after that single group.
			var remainingEntitlements = new HashSet<string>(entitlements);

			// The current time is read once, so every group is judged against the same instant.
			foreach (var group in resolver.GetAllActiveEntitlementGroupsValidInContext(DateTime.UtcNow))
			{
				var foundEntitlementsForGroup = group.FindEntitlements(remainingEntitlements);
				resultSet.UnionWith(foundEntitlementsForGroup);
				// A wildcard request is never removed by an identifier, so it keeps searching
				// every active group.
				remainingEntitlements.ExceptWith(foundEntitlementsForGroup.Select(e => e.Identifier));
				if (remainingEntitlements.Count < 1)
					break;
			}

			return new ReadOnlyCollection<Entitlement>(resultSet.ToList());

        }

        /// <summary>
		/// Find a list of the given entitlements from the list of Entitlements contained within this EntitlementGroup.
		/// </summary>
        /// Params can contain '*' wildcard, but must be the last element after a '.' separator
        /// ie (entitlement.two.*)
        ///
		/// <param name="group">group to test</param>
		/// <param name="entitlements">list of entitlements to find</param>
		/// <returns>list of entitlements found. empty if no matches</returns>
		public static IReadOnlyCollection<Entitlement> FindEntitlements(this IEntitlementGroup group, params string[] entitlements)
		{
			return group.FindEntitlements(new HashSet<string>(entitlements));
        }

		/// <summary>
		/// Find a list of the given entitlements from the list of Entitlements contained within this EntitlementGroup.
		/// </summary>
		/// With an entitlements collection count > 0, params can contain '*' wildcard, but must be the last element
		/// after a '.' separator. ie (entitlement.two.*)
		/// <param name="group">group to test</param>
		/// <param name="entitlements">list of entitlements to find</param>
		/// <returns>list of entitlements found. empty if no matches</returns>
		public static IReadOnlyCollection<Entitlement> FindEntitlements(this IEntitlementGroup group, ISet<string> entitlements = null)
		{
			// A null or empty request returns every entitlement in the group.
			if (entitlements == null || entitlements.Count < 1)
			{
				return new ReadOnlyCollection<Entitlement>(group.Entitlements.ToList());
			}

			var result = new Collection<Entitlement>();
			// An entitlement matched by two requested names, such as "a.b" and "a.*", is added
			// twice; the result is not de-duplicated.
			foreach (var entitlement in entitlements)
			{
				if (String.IsNullOrWhiteSpace(entitlement))
				{
					throw new ArgumentException("Invalid entitlement requested (null or empty)");
				}

				var wildcardTest = false;
				var test = entitlement;

				var wildcardIndex = test.IndexOf('*');
				if (wildcardIndex >= 0)
				{
					// Only a trailing ".*" is accepted: "*" alone, "a*", "*a" and "a.*.b" all
					// throw. Testing Length == 1 first keeps "*" from reading the character before
					// index 0.
					if (test.Length == 1 || wildcardIndex != (test.Length - 1) || test[wildcardIndex - 1] != '.')
					{
						throw new ArgumentException($"Invalid entitlement requested: {entitlement}. Wildcard must follow '.' character", "entitlements");
					}

					// Strips the ".*" suffix: "entitlement.two.*" becomes "entitlement.two", which
					// then matches that identifier itself and any "entitlement.two.<something>".
					test = test.Substring(0, wildcardIndex - 1);
					wildcardTest = true;
				}

				foreach (var groupEntitlement in group.Entitlements)
				{
					var groupEntitlementIdentifier = groupEntitlement.Identifier;
					if (groupEntitlementIdentifier.Equals(test, StringComparison.InvariantCultureIgnoreCase))
					{
						result.Add(groupEntitlement);
					}
					else if (wildcardTest)
					{
						// Appending '.' keeps "entitlement.two" from matching
						// "entitlement.twofold".
						if (groupEntitlementIdentifier.StartsWith($"{test}.", StringComparison.InvariantCultureIgnoreCase))
						{
							result.Add(groupEntitlement);
						}

					}
				}
			}

			return result;

		}

		public static bool IsProductEntitlement(this IResolver resolver, String entitlement)
		{
			return resolver.IsEditorEntitlement(entitlement)
			       || resolver.IsArtEngineEntitlement(entitlement)
			       || resolver.IsIndustrialEntitlement(entitlement);
		}
        
        public static bool IsEditorEntitlement(this IResolver resolver, String entitlement)
		{
			return k_EditorEntitlements.Contains(entitlement);
		}
		
		private static bool IsArtEngineEntitlement(this IResolver resolver, String entitlement)
		{
			return k_ArtEngineEntitlements.Contains(entitlement);
		}

		private static bool IsIndustrialEntitlement(this IResolver resolver, String entitlement)
		{
			return k_IndustrialEntitlements.Contains(entitlement);
		}

		/// <summary>
		/// Convert the generated xml schema objects to the wrapper .NET objects
		/// </summary>
		/// <param name="xmlEntitlement">server response entitlement</param>
		/// <returns>Entitlement object</returns>
		public static Entitlement ToEntitlement(this Xml.Schema.Entitlement xmlEntitlement)
		{
			// A missing or non-numeric count becomes 1, as in the single-argument constructor; "0"
			// or a negative number is kept as given.
			if (!Int32.TryParse(xmlEntitlement.Count, out var count))
				count = 1;
			return new Entitlement(xmlEntitlement.Id, count, xmlEntitlement.Any);
		}

		/// <summary>
		/// Is the resolver valid given the current time and entitlement group.
		/// At least one product will be returned in the FindActiveEntitlements method
		/// </summary>
		/// <param name="resolver">resolver containing the groups in its context</param>
		/// <returns>true if time is between start and end date.</returns>
		public static bool IsCurrentlyActive(this IResolver resolver)
		{
			// Unlike GetAllActiveEntitlementGroupsValidInContext, this considers every group
			// rather than only those valid in context.
			return resolver.GetAllEntitlementGroups().Any(entitlementGroup => entitlementGroup.IsValidAt(DateTime.UtcNow));
		}
		
		public static IEnumerable<IEntitlementGroup> GetAllActiveEntitlementGroupsValidInContext(this IResolver resolver, DateTime utcTime)
		{
			// Deferred: the filter runs on each enumeration, always against the utcTime passed
			// here.
			return resolver.GetAllEntitlementGroupsValidInContext().Where(entitlementGroup => entitlementGroup.IsValidAt(utcTime));
        }

		

		/// <summary>
		/// Return a collection of all the entitlement group ids
		/// </summary>
        public static IEnumerable<string> GetAllEntitlementGroupIds(this IResolver resolver)
        {
	        return resolver.GetAllEntitlementGroupsValidInContext().Select(e => e.Identifier);
        }

		/// <summary>
		/// Get the entitlement groups valid in context that have the given license type.
		/// </summary>
		/// <param name="resolver">This resolver object</param>
		/// <param name="licenseType">expected xml licenese type</param>
		/// <returns>Matching entitlement groups or null if there is no resolver</returns>
		public static IEnumerable<IEntitlementGroup> GetAllEntitlementGroupsValidInContextByType(this IResolver resolver, LicenseType licenseType)
		{
			// Returns null rather than an empty sequence when there is no resolver, so callers
			// must check before enumerating.
			if (resolver == null)
				return null;

			return resolver.GetAllEntitlementGroupsValidInContext().Where(entitlementGroup => entitlementGroup.LicenseType == licenseType);
        }


    }
}
