using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Logs the resources the program uses.
    /// </summary>
    public static class UtilizationStatus
    {
        /// <summary>
        /// Logs the process's CPU time and the bytes sent and received on the network interfaces.
        /// </summary>
        public static void Track_CPU_Network_Utilization()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                long sent = interfaces.Sum(x => x.GetIPv4Statistics().BytesSent);
                long received = interfaces.Sum(x => x.GetIPv4Statistics().BytesReceived);
                Logger.Log(string.Format("CPU time {0} s, network bytes sent {1}, received {2}", process.TotalProcessorTime.TotalSeconds, sent, received));
            }
        }
    }
}
