namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Download progress report of an order.
    /// </summary>
    public class DownloadProgressRequest
    {
        /// <summary>
        /// Order ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Progress step.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Progress text.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Percentage done.
        /// </summary>
        public string Percentage { get; set; }

        /// <summary>
        /// Download address.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Download speed.
        /// </summary>
        public string Speed { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Error details.
        /// </summary>
        public string Detail { get; set; }
    }
}
