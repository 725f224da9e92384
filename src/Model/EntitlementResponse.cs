using System.Collections.Generic;

namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// The support site's answer to a sign-in.
    /// </summary>
    public class EntitlementResponse
    {
        /// <summary>
        /// 0 = signed in, 201 = wrong credentials, 202 = no active orders.
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// Session of the signed-in user.
        /// </summary>
        public string sessionId { get; set; }

        /// <summary>
        /// Active orders of the user.
        /// </summary>
        public List<ActiveOrders> ActiveOrders { get; set; } = new List<ActiveOrders>();
    }
}
