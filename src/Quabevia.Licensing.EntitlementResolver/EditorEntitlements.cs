/*
 * Public constants name each editor entitlement string so that each one is spelled once. Because
 * they are const, each value is copied into every assembly that references it at compile time, so
 * changing a string also means rebuilding those assemblies.
 */
namespace Quabevia.Licensing.EntitlementResolver {
    public static class EditorEntitlements {
        /// <summary>
        /// This value is the leading segment of every other identifier in the class except the
        /// cn-prefixed ones and UseQuabeviaForSmallThings, so a prefix test rather than an equality
        /// test would match nearly all of them.
        /// </summary>
        public const string UseEditor = "com.unity.editor";
        public const string UseEditorUi = "com.unity.editor.ui";
        public const string UseEditorHeadless = "com.unity.editor.headless";
        public const string UseClusterRendering = "com.unity.editor.cluster";
        public const string UseDarkSkin = "com.unity.editor.dark-skin";
        public const string DisableEditorAnalytics = "com.unity.editor.disable-editor-analytics";
        public const string DisableSplashScreen = "com.unity.editor.disable-splash-screen";
        public const string UseLegacyEmbeddedFlag = "com.unity.editor.legacy.embedded";
        public const string UseLegacyProFlag = "com.unity.editor.legacy.pro";
        public const string UseLegacyTeamLicense = "com.unity.editor.legacy.team-license";
        public const string BuildForAndroid = "com.unity.editor.platforms.android";
        /// <summary>
        /// Each pro variant is the base platform string with a trailing .pro segment, so base and
        /// pro stay distinct under exact comparison but not under a prefix test.
        /// </summary>
        public const string BuildForAndroidPro = "com.unity.editor.platforms.android.pro";
        public const string BuildForiOS = "com.unity.editor.platforms.ios";
        public const string BuildForiOSPro = "com.unity.editor.platforms.ios.pro";
        public const string BuildForNintendo3Ds = "com.unity.editor.platforms.nintendo3ds";
        public const string BuildForPS4 = "com.unity.editor.platforms.ps4";
        public const string BuildForUwp = "com.unity.editor.platforms.uwp";
        /// <summary>
        /// The value is the UWP identifier with .pro appended, which pairs it with BuildForUwp
        /// above whatever the name says.
        /// </summary>
        public const string BuildForWinRtPro = "com.unity.editor.platforms.uwp.pro";
        public const string BuildForVita = "com.unity.editor.platforms.vita";
        public const string BuildForXboxOne = "com.unity.editor.platforms.xboxone";
        public const string BuildForPzazz = "com.unity.editor.platforms.pzazz";
        public const string BuildForHMIAndroid = "com.unity.editor.platforms.hmiandroid";
        public const string BuildForHMIQnx = "com.unity.editor.platforms.hmiqnx";
        public const string BuildForHMILinux = "com.unity.editor.platforms.hmilinux";
        public const string BuildForOpenHarmony = "com.unity.editor.platforms.openharmony";
        public const string DisableWatermarking = "com.unity.editor.watermarks.disable";
        public const string CompliantUnity = "com.unity.editor.unity.compliant";
        public const string UseEduWatermark = "com.unity.editor.watermarks.edu";
        public const string UsePrototypingWatermark = "com.unity.editor.watermarks.prototyping";
        public const string UseTrialWatermark = "com.unity.editor.watermarks.trial";
        public const string UseTimeLimitedLicense = "com.unity.editor.time-limited-license";
        /// <summary>
        /// Its value lies outside the editor segment shared by the neighbouring constants, so
        /// grouping editor entitlements by prefix leaves it out.
        /// </summary>
        public const string UseQuabeviaForSmallThings = "com.unity.tiny";
        public const string AllowEditorMixUsage = "com.unity.editor.allow-mix-usage";
        public const string BuildForArmLinux = "com.unity.editor.platforms.armlinux";
        public const string BuildForMiniGame = "com.unity.editor.platforms.minigame";
        /// <summary>
        /// This identifier is separate from DisableWatermarking, not a variant of it.
        /// </summary>
        public const string ForceDisableWatermark = "com.unity.editor.watermarks.forcedisable";
        public const string ForceGuidEncryption = "com.unity.editor.guid.encryption";
        public const string BuildForArmLinuxDedicatedServer = "com.unity.editor.platforms.armlinux.dedicatedserver";
        /// <summary>
        /// The analytics flags are spelled two ways, disabled in these two and enable in the next
        /// two, so copy the values exactly rather than by pattern.
        /// </summary>
        public const string DisableOpenHarmonyAnalytics = "com.unity.editor.open-harmony.analytics.disabled";
        public const string DisableMiniGameAnalytics = "com.unity.editor.mini-game.analytics.disabled";
        public const string EnableAndroidAnalytics = "com.unity.editor.android.analytics.enable";
        public const string EnableIOSAnalytics = "com.unity.editor.ios.analytics.enable";
        /// <summary>
        /// These seven cn-prefixed values and AllowHMIRP below repeat the strings in
        /// IndustryEntitlements under other names. A change on one side must be mirrored on the
        /// other, or the two names stop naming the same entitlement.
        /// </summary>
        public const string AllowCADToolKit = "cn.quabevia.cadtoolkit";
        public const string AllowCADStuido = "cn.quabevia.cadstudio";
        public const string AllowCADScenario = "cn.quabevia.cadscenario";
        public const string AllowCADUMT = "cn.quabevia.umt";
        public const string AllowLiveLinkConnector = "cn.quabevia.livelink.connector";
        public const string AllowAssetManager = "cn.quabevia.assetmanager";
        public const string AllowIndustrialCloudRendering = "cn.quabevia.cloudrendering";
        /// <summary>
        /// Despite its name, this holds an identifier string like the rest, not a date.
        /// </summary>
        public const string LastActivationDate = "com.unity.editor.last.activation.date";
        /// <summary>
        /// Each subplatform identifier shares the minigame subplatform prefix and ends in the
        /// subplatform name. Each one has a matching watermark-disable string further down.
        /// </summary>
        public const string BuildForSubplatformWechat = "com.unity.editor.minigame.subplatform.wechat";
        public const string BuildForSubplatformMinihost = "com.unity.editor.minigame.subplatform.minihost";
        public const string BuildForSubplatformTaptap = "com.unity.editor.minigame.subplatform.taptap";
        public const string BuildForSubplatformMetaapp233 = "com.unity.editor.minigame.subplatform.metaapp233";
        public const string BuildForSubplatformDouyin = "com.unity.editor.minigame.subplatform.douyin";
        public const string BuildForSubplatformKuaishou = "com.unity.editor.minigame.subplatform.kuaishou";
        public const string BuildForSubplatformXiaomi = "com.unity.editor.minigame.subplatform.xiaomi";
        /// <summary>
        /// The duration lives only in the final segment, 2d here and 7d next, so getting a number
        /// means parsing the string.
        /// </summary>
        public const string BuildExpirationTime2Day = "com.unity.editor.unity.expiration.2d";
        public const string BuildExpirationTime7Day = "com.unity.editor.unity.expiration.7d";
        /// <summary>
        /// Each string here is the matching subplatform identifier above with .watermark.disable
        /// appended, one per subplatform and in the same order.
        /// </summary>
        public const string DisableWechatSubplatformWatermark = "com.unity.editor.minigame.subplatform.wechat.watermark.disable";
        public const string DisableMinihostSubplatformWatermark = "com.unity.editor.minigame.subplatform.minihost.watermark.disable";
        public const string DisableTaptapSubplatformWatermark = "com.unity.editor.minigame.subplatform.taptap.watermark.disable";
        public const string DisableMetaapp233SubplatformWatermark = "com.unity.editor.minigame.subplatform.metaapp233.watermark.disable";
        public const string DisableDouyinSubplatformWatermark = "com.unity.editor.minigame.subplatform.douyin.watermark.disable";
        public const string DisableKuaishouSubplatformWatermark = "com.unity.editor.minigame.subplatform.kuaishou.watermark.disable";
        public const string DisableXiaomiSubplatformWatermark = "com.unity.editor.minigame.subplatform.xiaomi.watermark.disable";
        public const string EnablePlayableAdsWatermark = "com.unity.editor.playableads.watermark";
        public const string AllowHMIRP = "cn.quabevia.hmirp";
        /// <summary>
        /// These two identifiers differ only in their final digit.
        /// </summary>
        public const string BuildForSwitch1 = "com.unity.editor.platforms.switch1";
        public const string BuildForSwitch2 = "com.unity.editor.platforms.switch2";
    }
}
