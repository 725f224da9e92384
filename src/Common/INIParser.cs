using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.Common
{
    /// <summary>
    /// Reads the INI file of the command line (/i:) into a DDM, as the META file would give it.
    /// <para>Format: four sections, one line per item. The section is the list (Constants.PartitionList,
    /// FileList, ManualFileList, INIFileContentsHeading), the key names the item (Partition1, Partition2 ...),
    /// the value holds the item's fields as Name=Value pairs separated by ';', the names being the Model's
    /// property names. Blank lines and lines starting with ';' or '#' are skipped; section names, keys and
    /// field names are not case-sensitive; the lines of unknown sections (and those before the first section) are
    /// skipped unread.</para>
    /// <code>
    /// [Partitions]
    /// Partition1=ID=1;Format=FAT32;FileSystem=FAT32;Label=BOOT;Size=1024
    /// Partition2=ID=2;Format=NTFS;FileSystem=NTFS;Label=RECOVERY;Size=0
    /// [Files]
    /// File1=Name=recovery.7z;Partition=2;Copy=0;CopyPath=\;Type=1;Size=2048;ISOLevelMD5=...;CheckSHA=...;Key=...
    /// File2=Name=drivers.iso;Partition=1;Copy=1;CopyPath=\DRIVERS;Size=4096;ISOLevelMD5=...
    /// [FileContents]
    /// FileContent1=File=recovery.7z;Path=\sources\install.wim;MD5=...;CheckSHA=...;Size=20;SType=MB
    /// [ManualFiles]
    /// ManualFile1=Name=aod.txt;Copypath=\RECOVERY;Partition=2;OsTag=W11;CheckSha=...;FContent=line 1\nline 2
    /// </code>
    /// <para>Partition fields: ID, Format, FileSystem, Label, Size (MB, 0 = the rest of the key).
    /// File fields: Name, CopyPath, ISOLevelMD5, CheckSHA, Key, Source, SType, DownloadStatus, IsSelected,
    /// Partition, Copy, Type, Size (MB when Type is 0, KB when Type is 1; MB for every file of a key without
    /// manual files). FileContent fields: File (the Name of its file in [Files]), Path, MD5,
    /// CheckSHA, SType, Size. ManualFile fields: Name, Copypath, ISOLevelMD5, CheckSha, OsTag, Partition,
    /// FContent. A text field that a line leaves out reads as empty. FContent must be the last field: it takes the rest of the line, with \n for a line break.
    /// Numbers are written with '.' as decimal point. A file content naming no file of [Files], a field that is
    /// not a property of the item, a bad number or a line without '=' in one of the four sections makes the file malformed.</para>
    /// </summary>
    public static class INIParser
    {
        #region Fields

        /// <summary>
        /// Field of a manual file that holds the file's text and takes the rest of the line.
        /// </summary>
        private const string ContentField = "FContent";

        /// <summary>
        /// Field of a file content that names its file.
        /// </summary>
        private const string FileField = "File";

        #endregion

        #region Methods

        /// <summary>
        /// Reads an INI file into a DDM whose Recovery holds the partitions, files and manual files.
        /// </summary>
        /// <param name="iniPath">Path of the INI file.</param>
        /// <returns>The DDM, or null when the file is malformed or has no partition.</returns>
        /// <exception cref="FileNotFoundException">The INI file does not exist.</exception>
        public static DDM ParseINI(string iniPath)
        {
            if (!System.IO.File.Exists(iniPath))
            {
                throw new FileNotFoundException(Constants.ININotFound, iniPath);
            }

            try
            {
                Recovery recovery = new Recovery();
                List<KeyValuePair<string, FileContent>> fileContents = new List<KeyValuePair<string, FileContent>>();
                string section = string.Empty;

                foreach (string rawLine in System.IO.File.ReadAllLines(iniPath))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }

                    if (!IsSection(section, Constants.PartitionList) && !IsSection(section, Constants.FileList)
                        && !IsSection(section, Constants.ManualFileList) && !IsSection(section, Constants.INIFileContentsHeading))
                    {
                        continue;
                    }

                    int separator = line.IndexOf('=');
                    if (separator <= 0)
                    {
                        throw new FormatException("Line without key: " + line);
                    }
                    Dictionary<string, string> fields = ParseFields(line.Substring(separator + 1));

                    if (IsSection(section, Constants.PartitionList))
                    {
                        recovery.PartitionList.Add(Fill(new Partition(), fields));
                    }
                    else if (IsSection(section, Constants.FileList))
                    {
                        recovery.FileList.Add(Fill(new Model.File(), fields));
                    }
                    else if (IsSection(section, Constants.ManualFileList))
                    {
                        recovery.ManualFileList.Add(Fill(new ManualFile(), fields));
                    }
                    else if (IsSection(section, Constants.INIFileContentsHeading))
                    {
                        string owner;
                        if (!fields.TryGetValue(FileField, out owner))
                        {
                            throw new FormatException("File content without file: " + line);
                        }
                        fields.Remove(FileField);
                        fileContents.Add(new KeyValuePair<string, FileContent>(owner, Fill(new FileContent(), fields)));
                    }
                }

                foreach (KeyValuePair<string, FileContent> fileContent in fileContents)
                {
                    recovery.FileList.First(x => string.Equals(x.Name, fileContent.Key, StringComparison.OrdinalIgnoreCase))
                        .FileContentList.Add(fileContent.Value);
                }

                if (recovery.PartitionList.Count == 0)
                {
                    Logger.Log("INI file has no partitions: " + iniPath);
                    return null;
                }
                return new DDM { Recovery = recovery };
            }
            catch (Exception ex)
            {
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("There was an exception caused during parsing of INI file", ex);
                }
                Logger.Log("Parsing of INI file failed");
                return null;
            }
        }

        /// <summary>
        /// Tells whether the current section is the list section of the given name.
        /// </summary>
        private static bool IsSection(string section, string name)
        {
            return string.Equals(section, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits "Name=Value;Name=Value" into its fields; FContent takes the rest of the line.
        /// </summary>
        private static Dictionary<string, string> ParseFields(string value)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string rest = value;
            while (rest.Trim().Length > 0)
            {
                int separator = rest.IndexOf('=');
                if (separator <= 0)
                {
                    throw new FormatException("Field without name: " + rest);
                }
                string name = rest.Substring(0, separator).Trim();
                rest = rest.Substring(separator + 1);

                if (string.Equals(name, ContentField, StringComparison.OrdinalIgnoreCase))
                {
                    fields[name] = rest.Replace("\\n", "\n");
                    break;
                }
                int end = rest.IndexOf(';');
                fields[name] = (end < 0 ? rest : rest.Substring(0, end)).Trim();
                rest = end < 0 ? string.Empty : rest.Substring(end + 1);
            }
            return fields;
        }

        /// <summary>
        /// Sets the item's properties named by the fields; an unknown name or a bad number is a FormatException.
        /// A text property that no field names reads as empty.
        /// </summary>
        private static T Fill<T>(T item, Dictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> field in fields)
            {
                PropertyInfo property = typeof(T).GetProperty(field.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !(property.PropertyType == typeof(string) || property.PropertyType.IsPrimitive))
                {
                    throw new FormatException("Unknown field " + field.Key + " of " + typeof(T).Name);
                }
                property.SetValue(item, Convert.ChangeType(field.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(x => x.PropertyType == typeof(string) && x.GetValue(item) == null))
            {
                property.SetValue(item, string.Empty);
            }
            return item;
        }

        #endregion
    }
}
