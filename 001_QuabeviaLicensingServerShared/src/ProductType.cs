namespace Quabevia.Licensing.Server.Shared
{
    /// <summary>
    /// None is zero and the default. Inserting members shifts the numeric values of the ones after
    /// them.
    /// </summary>
    public enum ProductType
    {
        None,
        QuabeviaIndustrialEditor,
        QuabeviaIndustrialAssetManager,
        QuabeviaIndustrialCADScenario,
        QuabeviaIndustrialCADStudio,
        QuabeviaIndustrialLiveLink,
        QuabeviaIndustrialUMT,
        QuabeviaIndustrialCloudRendering
    }
}
