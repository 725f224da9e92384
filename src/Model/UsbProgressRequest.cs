namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// USB creation progress report of an order.
    /// </summary>
    public class UsbProgressRequest
    {
        /// <summary>
        /// Order ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Step 1 to 7 (Constants.Decryptioncomplete to USBcreationfinished).
        /// </summary>
        public int Step { get; set; }

        /// <summary>
        /// Details.
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Step name.
        /// </summary>
        public string Status { get; set; }
    }
}
