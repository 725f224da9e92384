using System;
using System.Globalization;
using System.IO;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Writes the application log and the command-line log.
    /// </summary>
    public static class Logger
    {
        #region Fields
        private static readonly object locker = new object();

        /// <summary>
        /// Name of the application log file under Constants.logDirectory.
        /// </summary>
        public const string LogFileName = "USBRecoveryCreator.log";
        #endregion

        #region Methods
        /// <summary>
        /// Appends a timestamped line to the application log.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Log(string message)
        {
            Append(Constants.logDirectory, LogFileName, Stamp(message));
        }

        /// <summary>
        /// Appends a timestamped message and the exception's details to the application log.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        public static void LogException(string message, Exception ex)
        {
            Append(Constants.logDirectory, LogFileName, Stamp(message + Environment.NewLine + ex));
        }

        /// <summary>
        /// Appends a line to the log file of a command-line run (the /l: argument).
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="logFolder">Folder of the log file.</param>
        /// <param name="logFileName">Name of the log file.</param>
        /// <param name="isHeading">true writes the line as it is, without timestamp (headings and list titles).</param>
        public static void LogCommandStatements(string message, string logFolder, string logFileName, bool isHeading = false)
        {
            Append(logFolder, logFileName, isHeading ? message : Stamp(message));
        }

        private static string Stamp(string message)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message;
        }

        private static void Append(string folder, string fileName, string line)
        {
            try
            {
                lock (locker)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, fileName), line + Environment.NewLine);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // Logging must never stop the program.
            }
        }
        #endregion
    }
}
