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
        QuabeviaIndustrialCloudRendering,
        // Other names callers use for "no product type"; they equal None, so none of them is sent
        // to the server and none shifts a value.
        Undefined = None,
        Invalid = None,
        Unknown = None
    }
}
