namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Machine details sent with the sign-in.
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// Brand.
        /// </summary>
        public string brand { get; set; }

        /// <summary>
        /// Machine type.
        /// </summary>
        public string machineType { get; set; }

        /// <summary>
        /// Client ID.
        /// </summary>
        public string clientId { get; set; }
    }
}
