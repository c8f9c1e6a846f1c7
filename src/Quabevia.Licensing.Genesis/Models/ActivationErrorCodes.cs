namespace Quabevia.Licensing.Genesis.Models
{
    /// <summary>
    /// Codes GenesisClient gives to 422 activation failures, numbered in order from 0.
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
