namespace USBRecoveryCreator.Model
{
    /// <summary>
    /// The USB key chosen for an order.
    /// </summary>
    public class USB
    {
    }
}
