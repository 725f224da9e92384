namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// The support site's answer to a regenerate-URL request.
    /// </summary>
    public class RegenerateUrlResponse
    {
        /// <summary>
        /// 0 = Source holds the new address.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// New download address.
        /// </summary>
        public string Source { get; set; }
    }
}
