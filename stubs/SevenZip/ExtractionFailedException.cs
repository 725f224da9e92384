// Stand-in for SevenZipSharp's SevenZip.ExtractionFailedException (SevenZipSharp is not served on NuGet).
using System;

namespace SevenZip
{
    /// <summary>
    /// Thrown when an archive can't be opened, listed or extracted.
    /// </summary>
    public class ExtractionFailedException : Exception
    {
        #region Constructors
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">What failed.</param>
        /// <param name="inner">The cause.</param>
        public ExtractionFailedException(string message, Exception inner) : base(message, inner)
        {
        }
        #endregion
    }
}
