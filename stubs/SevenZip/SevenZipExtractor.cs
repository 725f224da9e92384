// Stand-in for SevenZipSharp's SevenZip.SevenZipExtractor (SevenZipSharp is not served on NuGet); SharpCompress does the work.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Readers;

namespace SevenZip
{
    /// <summary>
    /// Reads an archive (7z, zip and the other formats SharpCompress knows), with or without a password. Each call
    /// opens the archive file and closes it before it returns, so the file is never held open between calls.
    /// </summary>
    public class SevenZipExtractor
    {
        #region Fields
        private readonly string archivePath;
        private readonly string password;
        private ReadOnlyCollection<ArchiveFileInfo> archiveFileData;
        #endregion

        #region Constructors
        /// <summary>
        /// An archive that has no password.
        /// </summary>
        /// <param name="archivePath">Path of the archive.</param>
        public SevenZipExtractor(string archivePath) : this(archivePath, null)
        {
        }

        /// <summary>
        /// An archive with its password.
        /// </summary>
        /// <param name="archivePath">Path of the archive.</param>
        /// <param name="password">Password of the archive.</param>
        public SevenZipExtractor(string archivePath, string password)
        {
            this.archivePath = archivePath;
            this.password = password;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The entries of the archive.
        /// </summary>
        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData
        {
            get
            {
                if (archiveFileData == null)
                {
                    try
                    {
                        using (IArchive archive = OpenArchive())
                        {
                            archiveFileData = archive.Entries
                                .Select(entry => new ArchiveFileInfo { FileName = entry.Key, IsDirectory = entry.IsDirectory })
                                .ToList()
                                .AsReadOnly();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ExtractionFailedException("Unable to read the archive's entries", ex);
                    }
                }
                return archiveFileData;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes one entry's content to a stream.
        /// </summary>
        /// <param name="fileName">The entry's FileName as ArchiveFileData gives it.</param>
        /// <param name="stream">Where the content goes.</param>
        public void ExtractFile(string fileName, Stream stream)
        {
            try
            {
                using (IArchive archive = OpenArchive())
                using (Stream entryStream = archive.Entries.First(x => x.Key == fileName).OpenEntryStream())
                {
                    entryStream.CopyTo(stream);
                }
            }
            catch (Exception ex)
            {
                throw new ExtractionFailedException("Unable to extract " + fileName, ex);
            }
        }

        /// <summary>
        /// Opens the archive file with the password; the caller closes it.
        /// </summary>
        private IArchive OpenArchive()
        {
            return ArchiveFactory.OpenArchive(archivePath, new ReaderOptions { Password = password, LeaveStreamOpen = false });
        }
        #endregion
    }
}
