namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// An active order of the signed-in user.
    /// </summary>
    public class ActiveOrders
    {
        /// <summary>
        /// Order ID.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Operating system.
        /// </summary>
        public string os { get; set; }

        /// <summary>
        /// Serial number of the machine.
        /// </summary>
        public string serialNumber { get; set; }

        /// <summary>
        /// Machine type.
        /// </summary>
        public string machineType { get; set; }
    }
}
