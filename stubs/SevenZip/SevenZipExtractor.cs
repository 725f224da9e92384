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
    /// Reads an archive (7z, zip and the other formats SharpCompress knows), with or without a password.
    /// </summary>
    public class SevenZipExtractor : IDisposable
    {
        #region Fields
        private readonly IArchive archive;
        private ReadOnlyCollection<ArchiveFileInfo> archiveFileData;
        #endregion

        #region Constructors
        /// <summary>
        /// Opens an archive that has no password.
        /// </summary>
        /// <param name="archivePath">Path of the archive.</param>
        public SevenZipExtractor(string archivePath) : this(archivePath, null)
        {
        }

        /// <summary>
        /// Opens an archive with its password.
        /// </summary>
        /// <param name="archivePath">Path of the archive.</param>
        /// <param name="password">Password of the archive.</param>
        public SevenZipExtractor(string archivePath, string password)
        {
            try
            {
                archive = ArchiveFactory.OpenArchive(archivePath, new ReaderOptions { Password = password });
            }
            catch (Exception ex)
            {
                throw new ExtractionFailedException("Unable to open archive " + archivePath, ex);
            }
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
                        archiveFileData = archive.Entries
                            .Select(entry => new ArchiveFileInfo { FileName = entry.Key, IsDirectory = entry.IsDirectory })
                            .ToList()
                            .AsReadOnly();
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
                IArchiveEntry entry = archive.Entries.First(x => x.Key == fileName);
                using (Stream entryStream = entry.OpenEntryStream())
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
        /// Closes the archive.
        /// </summary>
        public void Dispose()
        {
            archive.Dispose();
        }
        #endregion
    }
}
