/*
 * Holds the entitlement identifier strings for one tool's UI, trial, batch and offline use as
 * compile-time constants, so callers share a single spelling.
 */
using Quabevia.Licensing.EntitlementResolver;

namespace Quabevia.Licensing.EntitlementResolver {
    public static class ArtEngineEntitlements {
        public const string UseArtEngineUi = "com.unity.artengine.editor.ui";
        public const string UseArtEngineTrial = "com.unity.artengine.editor.trial";
        public const string UseArtEngineBatch = "com.unity.artengine.editor.batch";
        public const string UseArtEngineOffline = "com.unity.artengine.editor.offline";
    }
}
