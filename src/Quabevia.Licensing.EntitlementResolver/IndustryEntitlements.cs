/*
 * Industrial entitlement identifiers, all cn-prefixed unlike the editor set. Every value here is
 * also declared in EditorEntitlements under an Allow-prefixed name, so the two classes must change
 * together.
 */
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.EntitlementResolver {
    public static class IndustryEntitlements {
        public const string UseIndustrialAssetManager = "cn.quabevia.assetmanager";
        public const string UseIndustrialCadScenario = "cn.quabevia.cadscenario";
        public const string UseIndustrialCadStudio = "cn.quabevia.cadstudio";
        public const string UseIndustrialCadToolkit = "cn.quabevia.cadtoolkit";
        public const string UseIndustrialLiveLinkConnector = "cn.quabevia.livelink.connector";
        public const string UseIndustrialUMT = "cn.quabevia.umt";
        public const string UseIndustrialCloudRendering = "cn.quabevia.cloudrendering";
        public const string UseIndustrialHMIRP = "cn.quabevia.hmirp";
    }
}
