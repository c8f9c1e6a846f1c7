namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    /// <summary>
    /// Feature numbers of the ULF &lt;Features&gt; list and the entitlements each grants
    /// (read by UlfLicenseExtensions.ToEntitlements).
    /// The mappings follow the names of the EditorEntitlements constants (every edition grants
    /// the editor, plus its own flag).
    /// </summary>
    public enum UlfLicenseFeatures
    {
        [EntitlementMapping(EditorEntitlements.UseEditor)]
        UnityPersonalEdition = 0,
        [EntitlementMapping(EditorEntitlements.UseEditor)]
        [EntitlementMapping(EditorEntitlements.UseEduWatermark)]
        UnityEducationEdition = 1,
        [EntitlementMapping(EditorEntitlements.UseEditor)]
        [EntitlementMapping(EditorEntitlements.UseTrialWatermark)]
        UnityTrialEdition = 2,
        [EntitlementMapping(EditorEntitlements.UseEditor)]
        [EntitlementMapping(EditorEntitlements.UseLegacyProFlag)]
        UnityProEdition = 3,
        [EntitlementMapping(EditorEntitlements.BuildForHMIAndroid)]
        Hmi_Android = 4,
        [EntitlementMapping(EditorEntitlements.BuildForHMILinux)]
        Hmi_Linux = 5,
        [EntitlementMapping(EditorEntitlements.BuildForHMIQnx)]
        Hmi_Qnx = 6
    }
}
