namespace Quabevia.Licensing.Genesis.Models
{
    /// <summary>
    /// Codes GenesisClient gives to 422 activation failures. Their numbers are not in the tree;
    /// they are numbered here in order from 0.
    /// </summary>
    public enum ActivationErrorCodes
    {
        InvalidLicenseOrInstallation,
        NotAssignedToUser,
        MaximumNumberSeatsActivatedReached,
        ActivationOutsideOfAllowedTimeFrame,
        LicenseAndNumberOfSeatsExpired,
        SerialNumberActivatedManually,
        IpNotAuthorized
    }
}
