namespace Quabevia.Licensing.Ipc.Messages
{
    public class ManualLicenseActivationRequest : Message
    {
        public new const string RequestMessageType = nameof(ManualLicenseActivationRequest);
        /// <summary>
        /// The type tag is fixed by the base constructor and cannot be changed afterwards.
        /// </summary>
        public ManualLicenseActivationRequest() : base(RequestMessageType)
        {
        }

        /// <summary>
        /// Gets or sets the product name used to define the custom license file.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the version of the product used to define the custom license file.
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the location on disk where the custom license file is located.
        /// </summary>
        public string FilePath { get; set; }
    }
}
