namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// Sign-in request.
    /// </summary>
    public class Entitlement
    {
        /// <summary>
        /// Evritra ID.
        /// </summary>
        public string evritraID { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        public string password { get; set; }
    }
}
