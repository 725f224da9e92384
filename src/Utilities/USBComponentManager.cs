using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Raw access to a USB key's master boot record (partition table) through kernel32, the CRC of manual
    /// files and the browser. The drive is the WMI DeviceID of the disk, e.g. \\.\PHYSICALDRIVE1.
    /// </summary>
    public static class USBComponentManager
    {
        #region Constants
        private const int SectorSize = 512;
        private const long SectorsPerMB = Constants.MB / SectorSize;
        /// <summary>
        /// Sector 63 is the first sector after a 63-sector first track, which WriteChs also
        /// assumes.
        /// </summary>
        private const int FirstPartitionSector = 63;
        private const int MaxPartitions = 4;
        /// <summary>
        /// 446 + 4 × 16 = 510, where the two-byte boot signature starts.
        /// </summary>
        private const int PartitionTableOffset = 446;
        private const int PartitionEntrySize = 16;
        private const int DiskSignatureOffset = 440;
        private const int BootSignatureOffset = 510;
        private const byte ActiveFlag = 0x80;
        private const byte TypeFat32Lba = 0x0C;
        private const byte TypeNtfs = 0x07;

        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint FileShareRead = 0x00000001;
        private const uint FileShareWrite = 0x00000002;
        private const uint OpenExisting = 3;
        private const uint FileBegin = 0;
        private const uint IoctlDiskGetLengthInfo = 0x0007405C;
        private const uint IoctlDiskUpdateProperties = 0x00070140;
        private const uint IoctlVolumeGetVolumeDiskExtents = 0x00560000;
        private const int VolumeDiskExtentsSize = 32;
        private const int MountTimeoutMs = 30000;
        private const int MountPollMs = 500;
        #endregion

        #region Native Methods
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(SafeFileHandle file, byte[] buffer, uint numberOfBytesToRead,
            out uint numberOfBytesRead, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(SafeFileHandle file, byte[] buffer, uint numberOfBytesToWrite,
            out uint numberOfBytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetFilePointerEx(SafeFileHandle file, long distanceToMove, out long newFilePointer,
            uint moveMethod);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer,
            uint inBufferSize, out long outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer,
            uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer,
            uint inBufferSize, byte[] outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the URL in the default browser.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="browser">Not used: the default browser opens it.</param>
        public static void OpenUrlDefaultBrowser(string url, string browser)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Tells whether the drive is free, i.e. it opens for exclusive read/write access.
        /// </summary>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <returns>true when no other program holds the drive open; false when it is in use.</returns>
        public static bool CheckDriveStatus(string driveId)
        {
            // Share mode 0 asks for exclusive access, so any other open handle makes CreateFile
            // fail. A missing drive or lacking rights also gives false. The handle is closed right
            // away.
            using (SafeFileHandle drive = CreateFile(driveId, GenericRead | GenericWrite, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
            {
                return !drive.IsInvalid;
            }
        }

        /// <summary>
        /// Clears the four partition entries of the drive's MBR and lets Windows re-read it.
        /// </summary>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <returns>1 on success, 0 on failure.</returns>
        public static int DeletePartitions(string driveId)
        {
            try
            {
                using (SafeFileHandle drive = OpenDrive(driveId, GenericRead | GenericWrite))
                {
                    // The whole sector is read and written back, because raw disk I/O works in
                    // whole sectors. Only the 64 table bytes at 446 change; boot code, disk
                    // signature and boot signature stay.
                    byte[] mbr = ReadSectors(drive, 0, 1);
                    Array.Clear(mbr, PartitionTableOffset, MaxPartitions * PartitionEntrySize);
                    WriteSectors(drive, 0, mbr);
                    UpdateProperties(drive);
                }
                return 1;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to delete the partitions of " + driveId);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to delete the partitions of " + driveId, ex);
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes up to four primary partitions into the drive's MBR, one after the other from sector 63,
        /// with the boot signature and a disk signature, and lets Windows re-read it; returns once the first
        /// partition's volume is mounted (or the wait has run out).
        /// </summary>
        /// <param name="sizesMB">Partition sizes in MB; 0 = the rest of the disk. A partition is cut at the disk's end.</param>
        /// <param name="fileSystems">0 = FAT32 (type 0x0C), 1 = NTFS/exFAT (type 0x07).</param>
        /// <param name="hasMbr">1 marks the partition active (boot flag 0x80).</param>
        /// <param name="count">Number of partitions.</param>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <returns>The number of partitions written; 0 on failure.</returns>
        public static int SetPartitions(int[] sizesMB, int[] fileSystems, int[] hasMbr, int count, string driveId)
        {
            try
            {
                byte[] mbr;
                int written = 0;
                using (SafeFileHandle drive = OpenDrive(driveId, GenericRead | GenericWrite))
                {
                    long diskSectors = GetDiskLength(drive) / SectorSize;
                    mbr = ReadSectors(drive, 0, 1);

                    // A zero disk signature is replaced with a random non-zero one (1 to
                    // int.MaxValue − 1). An existing signature is kept, since Windows identifies
                    // MBR disks by it.
                    if (BitConverter.ToUInt32(mbr, DiskSignatureOffset) == 0)
                    {
                        byte[] diskSignature = BitConverter.GetBytes(new Random().Next(1, int.MaxValue));
                        Buffer.BlockCopy(diskSignature, 0, mbr, DiskSignatureOffset, 4);
                    }
                    // All four entries are cleared first, so any slot not filled below comes out
                    // empty.
                    Array.Clear(mbr, PartitionTableOffset, MaxPartitions * PartitionEntrySize);

                    long start = FirstPartitionSector;
                    // At most four primary entries fit in the MBR; extra sizes are ignored.
                    // sizesMB, fileSystems and hasMbr need at least that many items, or indexing
                    // throws and 0 is returned.
                    for (int i = 0; i < Math.Min(count, MaxPartitions); i++)
                    {
                        // int times long is computed in long, so large MB sizes don't overflow
                        // here.
                        long sectors = sizesMB[i] * SectorsPerMB;
                        // A size of 0, or one past the disk's end, takes the rest of the disk. On
                        // a 1,000,000-sector disk with start 63, that is 999,937 sectors. Any
                        // later partition then gets 0 sectors and the loop stops.
                        if (sectors == 0 || start + sectors > diskSectors)
                        {
                            sectors = diskSectors - start;
                        }
                        if (sectors <= 0)
                        {
                            break;
                        }

                        int entry = PartitionTableOffset + written * PartitionEntrySize;
                        mbr[entry] = hasMbr[i] == 1 ? ActiveFlag : (byte)0;
                        WriteChs(mbr, entry + 1, start);
                        // Any file-system value other than 0 gives 0x07. Only exactly 1 in hasMbr
                        // sets the active flag.
                        mbr[entry + 4] = fileSystems[i] == 0 ? TypeFat32Lba : TypeNtfs;
                        WriteChs(mbr, entry + 5, start + sectors - 1);
                        // Start and count are 32-bit little-endian LBA fields. The casts keep only
                        // the low 32 bits, so at most 2^32 sectors (2 TiB at 512 bytes) can be
                        // described.
                        Buffer.BlockCopy(BitConverter.GetBytes((uint)start), 0, mbr, entry + 8, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes((uint)sectors), 0, mbr, entry + 12, 4);

                        start += sectors;
                        written++;
                    }

                    // The 0x55 0xAA boot signature is always written, even when no entry was.
                    mbr[BootSignatureOffset] = 0x55;
                    mbr[BootSignatureOffset + 1] = 0xAA;
                    WriteSectors(drive, 0, mbr);
                    // IOCTL_DISK_UPDATE_PROPERTIES makes Windows re-read the partition table just
                    // written, so the new layout takes effect.
                    UpdateProperties(drive);
                }
                // WaitForVolume looks for the first entry's volume, so it is skipped when nothing
                // was written. It runs after the disk handle is closed, and a timeout isn't
                // reported to the caller.
                if (written > 0)
                {
                    WaitForVolume(driveId, mbr);
                }
                return written;
            }
            catch (Exception ex)
            {
                // Any exception gives 0, including one thrown after the MBR was written, such as
                // from UpdateProperties or WaitForVolume.
                Logger.Log("Unable to write the partitions of " + driveId);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to write the partitions of " + driveId, ex);
                }
                return 0;
            }
        }

        /// <summary>
        /// Rotates the first <paramref name="count"/> MBR entries by <paramref name="step"/>, so that with step 1 the
        /// next partition becomes the first entry (the one Windows mounts on a removable drive); count calls with
        /// step 1 bring the table back to its first order. Windows re-reads the table; returns once the new first
        /// partition's volume is mounted (or the wait has run out).
        /// </summary>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <param name="step">How many entries to rotate by.</param>
        /// <param name="count">Number of partitions.</param>
        /// <returns>1 on success, 0 on failure.</returns>
        public static int ChangeActivePartition(string driveId, int step, int count)
        {
            try
            {
                // Entries past count stay where they are, active flags included. A count of 0
                // writes the MBR back unchanged.
                count = Math.Min(count, MaxPartitions);
                byte[] mbr;
                using (SafeFileHandle drive = OpenDrive(driveId, GenericRead | GenericWrite))
                {
                    mbr = ReadSectors(drive, 0, 1);
                    byte[] entries = new byte[count * PartitionEntrySize];
                    Buffer.BlockCopy(mbr, PartitionTableOffset, entries, 0, entries.Length);
                    for (int i = 0; i < count; i++)
                    {
                        // Reads from the copy in entries, so slots already overwritten aren't read
                        // back. Example: count 3, step 1 puts old entries 1, 2, 0 into slots 0, 1,
                        // 2. A step of count or more wraps around. A negative step gives a
                        // negative index; BlockCopy throws and 0 is returned.
                        Buffer.BlockCopy(entries, ((i + step) % count) * PartitionEntrySize, mbr,
                            PartitionTableOffset + i * PartitionEntrySize, PartitionEntrySize);
                    }
                    WriteSectors(drive, 0, mbr);
                    UpdateProperties(drive);
                }
                // The wait's result is ignored; 1 is returned even when it timed out.
                WaitForVolume(driveId, mbr);
                return 1;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to change the active partition of " + driveId);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to change the active partition of " + driveId, ex);
                }
                return 0;
            }
        }

        /// <summary>
        /// Counts the MBR entries marked active (boot flag 0x80).
        /// </summary>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <returns>The number of active entries; 0 when there is none or the MBR can't be read.</returns>
        public static int IsAnyPartitionActive(string driveId)
        {
            try
            {
                // Read-only access is enough here, and the MBR isn't written back.
                using (SafeFileHandle drive = OpenDrive(driveId, GenericRead))
                {
                    byte[] mbr = ReadSectors(drive, 0, 1);
                    int active = 0;
                    for (int i = 0; i < MaxPartitions; i++)
                    {
                        // Only an exact 0x80 counts. The result is a count, so several active
                        // entries give more than 1.
                        if (mbr[PartitionTableOffset + i * PartitionEntrySize] == ActiveFlag)
                        {
                            active++;
                        }
                    }
                    return active;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to read the partitions of " + driveId);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to read the partitions of " + driveId, ex);
                }
                return 0;
            }
        }

        /// <summary>
        /// Computes the CRC-16/ARC (polynomial 0x8005 reflected = 0xA001, initial value 0) of a file.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="unused">Not used.</param>
        /// <returns>The CRC (0 to 0xFFFF).</returns>
        public static ulong GenerateFileInformation(string path, bool unused)
        {
            ushort crc = 0;
            // 81,920 bytes stays below the 85,000-byte large object heap threshold. An empty file
            // gives a CRC of 0. For the ASCII text 123456789, CRC-16/ARC gives 0xBB3D.
            byte[] buffer = new byte[81920];
            using (FileStream stream = System.IO.File.OpenRead(path))
            {
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < bytesRead; i++)
                    {
                        crc ^= buffer[i];
                        for (int bit = 0; bit < 8; bit++)
                        {
                            // Reflected form: shift right, then XOR 0xA001 when the bit shifted
                            // out was 1.
                            crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                        }
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes a buffer to the drive's raw sectors.
        /// </summary>
        /// <param name="buffer">The bytes to write.</param>
        /// <param name="sector">First sector (512 bytes each).</param>
        /// <param name="length">Number of bytes of the buffer to write; a last partial sector keeps its other bytes.</param>
        /// <param name="driveId">WMI DeviceID of the disk.</param>
        /// <returns>0 on success, -1 on failure.</returns>
        public static int WriteToDisk(byte[] buffer, int sector, int length, string driveId)
        {
            try
            {
                using (SafeFileHandle drive = OpenDrive(driveId, GenericRead | GenericWrite))
                {
                    // Rounds up to whole sectors: a length of 1000 gives 2 sectors, or 1024 bytes.
                    int sectorCount = (length + SectorSize - 1) / SectorSize;
                    // A partial last sector is first read from disk, so its other bytes are
                    // written back unchanged (the last 24 in that example). A whole-sector length
                    // needs no read. A buffer shorter than length makes BlockCopy throw, and -1 is
                    // returned.
                    byte[] data = length % SectorSize == 0 ? new byte[length] : ReadSectors(drive, sector, sectorCount);
                    Buffer.BlockCopy(buffer, 0, data, 0, length);
                    WriteSectors(drive, sector, data);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to write to " + driveId);
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to write to " + driveId, ex);
                }
                return -1;
            }
        }
        #endregion

        #region Private Methods
        private static SafeFileHandle OpenDrive(string driveId, uint access)
        {
            // Sharing read and write lets this open a disk whose volumes are mounted.
            // CheckDriveStatus, by contrast, asks for exclusive access.
            SafeFileHandle drive = CreateFile(driveId, access, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
            if (drive.IsInvalid)
            {
                // Throws rather than returning a value. Every public caller catches it and returns
                // its own failure value.
                throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateFile " + driveId);
            }
            return drive;
        }

        private static byte[] ReadSectors(SafeFileHandle drive, long sector, int sectorCount)
        {
            byte[] data = new byte[sectorCount * SectorSize];
            Seek(drive, sector);
            // The buffer is always a whole number of sectors, as raw disk reads need. A short read
            // counts as a failure.
            if (!ReadFile(drive, data, (uint)data.Length, out uint bytesRead, IntPtr.Zero) || bytesRead != data.Length)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "ReadFile at sector " + sector);
            }
            return data;
        }

        private static void WriteSectors(SafeFileHandle drive, long sector, byte[] data)
        {
            Seek(drive, sector);
            if (!WriteFile(drive, data, (uint)data.Length, out uint bytesWritten, IntPtr.Zero) || bytesWritten != data.Length)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "WriteFile at sector " + sector);
            }
        }

        private static void Seek(SafeFileHandle drive, long sector)
        {
            // The byte offset is sector × 512, in 64 bits: sector 63 is at byte 32,256.
            if (!SetFilePointerEx(drive, sector * SectorSize, out long newPosition, FileBegin))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "SetFilePointerEx to sector " + sector);
            }
        }

        private static long GetDiskLength(SafeFileHandle drive)
        {
            // IOCTL_DISK_GET_LENGTH_INFO returns a single 64-bit byte length, hence the out long
            // of sizeof(long).
            if (!DeviceIoControl(drive, IoctlDiskGetLengthInfo, IntPtr.Zero, 0, out long length, sizeof(long), out uint bytesReturned, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "IOCTL_DISK_GET_LENGTH_INFO");
            }
            return length;
        }

        private static void UpdateProperties(SafeFileHandle drive)
        {
            if (!DeviceIoControl(drive, IoctlDiskUpdateProperties, IntPtr.Zero, 0, IntPtr.Zero, 0, out uint bytesReturned, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "IOCTL_DISK_UPDATE_PROPERTIES");
            }
        }

        /// <summary>
        /// Waits until Windows has mounted the volume of the MBR's first entry again: a drive letter whose volume
        /// lies on this disk with that entry's start and length. Polls every MountPollMs for up to MountTimeoutMs.
        /// </summary>
        /// <param name="driveId">WMI DeviceID of the disk, ending in its number (\\.\PHYSICALDRIVEn).</param>
        /// <param name="mbr">The MBR just written.</param>
        /// <returns>true when the volume is mounted; false when the wait ran out.</returns>
        private static bool WaitForVolume(string driveId, byte[] mbr)
        {
            // Takes the trailing digits as the disk number: \\.\PHYSICALDRIVE12 gives 12. An ID
            // with no trailing digits makes uint.Parse throw. The callers then return their
            // failure value, even though the MBR has already been written.
            uint diskNumber = uint.Parse(driveId.Substring(driveId.TrimEnd("0123456789".ToCharArray()).Length));
            // The first entry's start and length in bytes, to compare with the volume extent. A
            // start of 63 sectors gives 32,256 bytes.
            long offset = BitConverter.ToUInt32(mbr, PartitionTableOffset + 8) * (long)SectorSize;
            long length = BitConverter.ToUInt32(mbr, PartitionTableOffset + 12) * (long)SectorSize;
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                foreach (string root in Environment.GetLogicalDrives())
                {
                    // Zero access rights are enough for the extents query, and sharing read and
                    // write lets volumes that are in use open. "E:\" becomes \\.\E:. Letters that
                    // fail to open, such as empty drives, are skipped.
                    using (SafeFileHandle volume = CreateFile(@"\\.\" + root.TrimEnd('\\'), 0, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
                    {
                        byte[] extents = new byte[VolumeDiskExtentsSize];
                        // The 32-byte buffer holds VOLUME_DISK_EXTENTS with exactly one extent:
                        // the count at 0, DiskNumber at 8, StartingOffset at 16 and ExtentLength
                        // at 24. A volume spread over several extents doesn't fit, so the call
                        // fails and that letter is skipped.
                        if (!volume.IsInvalid
                            && DeviceIoControl(volume, IoctlVolumeGetVolumeDiskExtents, IntPtr.Zero, 0, extents, (uint)extents.Length, out uint bytesReturned, IntPtr.Zero)
                            && BitConverter.ToUInt32(extents, 8) == diskNumber && BitConverter.ToInt64(extents, 16) == offset && BitConverter.ToInt64(extents, 24) == length)
                        {
                            return true;
                        }
                    }
                }
                Thread.Sleep(MountPollMs);
            } while (watch.ElapsedMilliseconds < MountTimeoutMs);
            Logger.Log("The volume of " + driveId + " was not mounted again within " + MountTimeoutMs / 1000 + " s");
            return false;
        }

        /// <summary>
        /// Writes the 3-byte CHS address of an LBA (255 heads, 63 sectors per track; past cylinder 1023 the
        /// maximum 1023/254/63, as for every LBA partition).
        /// </summary>
        private static void WriteChs(byte[] mbr, int offset, long lba)
        {
            // LBA 63 gives cylinder 0, head 1, sector 1. LBA 16,065 gives cylinder 1, head 0,
            // sector 1.
            long cylinder = lba / (255 * 63);
            long head = (lba / 63) % 255;
            long sector = (lba % 63) + 1;
            // Past cylinder 1023, reached from LBA 16,450,560 (1024 × 255 × 63), CHS can't hold
            // the address. The maximum is stored instead, and the LBA fields carry the real
            // position.
            if (cylinder > 1023)
            {
                cylinder = 1023;
                head = 254;
                sector = 63;
            }
            mbr[offset] = (byte)head;
            // Bits 0-5 hold the sector and bits 6-7 the top two cylinder bits. Cylinder 1023
            // (0x3FF) with sector 63 gives 0xFF here and 0xFF in the next byte.
            mbr[offset + 1] = (byte)(sector | ((cylinder >> 2) & 0xC0));
            mbr[offset + 2] = (byte)(cylinder & 0xFF);
        }
        #endregion
    }
}
