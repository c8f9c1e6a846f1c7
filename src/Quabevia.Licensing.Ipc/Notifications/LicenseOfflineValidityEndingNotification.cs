namespace Quabevia.Licensing.Ipc.Notifications
{
    /// <summary>
    /// Tells the clients that an entitlement group can be used offline only until
    /// OfflineValidityEndDate (round-trip UTC text), after which the licence must be updated online.
    /// </summary>
    public class LicenseOfflineValidityEndingNotification : Notification
    {
        public new const string RequestMessageType = nameof(LicenseOfflineValidityEndingNotification);

        public LicenseOfflineValidityEndingNotification() : base(RequestMessageType)
        {
        }

        public string EntitlementGroupId { get; set; }
        public string ProductName { get; set; }
        public string OfflineValidityEndDate { get; set; }
    }
}
