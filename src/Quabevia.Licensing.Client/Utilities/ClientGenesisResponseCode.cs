namespace Quabevia.Licensing.Client.Utilities
{
    /// <summary>
    /// Codes the client itself gives to failures of cloud licensing flows. They follow the non-HTTP
    /// licensing codes that start at 1500.
    /// </summary>
    public enum ClientGenesisResponseCode
    {
        UlfLicenseCreationError = 1501
    }
}
