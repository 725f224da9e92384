namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Download request for an order.
    /// </summary>
    public class DownloadRequst
    {
        /// <summary>
        /// Order ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 1 = take over a download running elsewhere.
        /// </summary>
        public int Force { get; set; }
    }
}
