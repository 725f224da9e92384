namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Request for a fresh download address of a file.
    /// </summary>
    public class RegenerateUrlRequest
    {
        /// <summary>
        /// Order ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName { get; set; }
    }
}
