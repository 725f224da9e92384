namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Root of every XML document the program reads or sends: the META file, the support site's requests and answers.
    /// </summary>
    public class DDM
    {
        /// <summary>
        /// Partitions, files and manual files of a recovery (META or INI).
        /// </summary>
        public Recovery Recovery { get; set; }

        /// <summary>
        /// The support site's answer to a sign-in.
        /// </summary>
        public EntitlementResponse EntitlementResponse { get; set; }

        /// <summary>
        /// The support site's answer to a download request.
        /// </summary>
        public DownloadResponse DownloadResponse { get; set; }

        /// <summary>
        /// The support site's answer to a regenerate-URL request.
        /// </summary>
        public RegenerateUrlResponse RegenerateUrlResponse { get; set; }

        /// <summary>
        /// Sign-in request.
        /// </summary>
        public Entitlement Entitlement { get; set; }

        /// <summary>
        /// Machine details sent with the sign-in.
        /// </summary>
        public Metrics Metrics { get; set; }

        /// <summary>
        /// Download request for an order.
        /// </summary>
        public DownloadRequst downloadRequest { get; set; }

        /// <summary>
        /// Download progress report.
        /// </summary>
        public DownloadProgressRequest downloadProgressRequest { get; set; }

        /// <summary>
        /// Request for a fresh download address of a file.
        /// </summary>
        public RegenerateUrlRequest regenerateUrlRequest { get; set; }

        /// <summary>
        /// USB creation progress report.
        /// </summary>
        public UsbProgressRequest usbProgressRequest { get; set; }
    }
}
