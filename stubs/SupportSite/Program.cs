// Stand-in for the Evritra support site (DDS): starts the Site on the loopback address given on the command line.
using System;
using System.Threading;

namespace SupportSite
{
    /// <summary>
    /// SupportSite.exe &lt;prefix&gt; &lt;data file&gt;, e.g. SupportSite.exe http://127.0.0.1:8085/ Data/SupportSite.xml
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves until the process is ended (Ctrl+C).
        /// </summary>
        /// <param name="args">The listener prefix and the data file.</param>
        /// <returns>0, or 1 on a wrong command line.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: SupportSite.exe <prefix, e.g. http://127.0.0.1:8085/> <data file>");
                return 1;
            }
            Site site = new Site(args[0], args[1]);
            site.Start();
            Console.WriteLine("Support site stand-in listening on " + args[0] + " (Ctrl+C stops it).");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
