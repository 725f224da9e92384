namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// The support site's answer to a download request.
    /// </summary>
    public class DownloadResponse
    {
        /// <summary>
        /// 0 = files follow; 301 expired, 302 completed, 303 not yours, 304 unknown session, 305 downloading elsewhere.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Files of the order.
        /// </summary>
        public Recovery Recovery { get; set; }
    }
}
