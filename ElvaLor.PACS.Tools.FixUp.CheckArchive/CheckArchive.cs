/*
 * For each archive folder listed in JBRaidDir, compares the files on disk with that folder's
 * JBFileMappings rows. Missing, wrong-size, checksum-failing and unreadable files go into
 * BadImages, and unmapped files go into ArchiveOrphaned. run prepares the tables first, checks the
 * folders in RaidDirID order, and calls FindDeleted last, so DELETED replaces any unfixed status
 * found earlier in the same run. The counters add up across all folders for the final summary.
 * With Restore, unfixed rows that the current checks no longer bear out are removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using ElvaLor.PACS.Tools.FixUp.Commons;
using MilaRen.DicomWeb.cmpDWTagRW;

namespace ElvaLor.PACS.Tools.FixUp.CheckArchive
{
  #region Data Structures
  /// <summary>
  /// The size and checksum recorded in the database for one archive locator.
  /// </summary>
  struct DBEntry
  {
    /// <summary>
    /// FileMappingID of the JBFileMappings row.
    /// </summary>
    public long  ArchiveLocator;
    /// <summary>
    /// -1 when the column is NULL, so a size check then fails for every file.
    /// </summary>
    public int   FileSizeInByte;
    /// <summary>
    /// 0 when NULL; read as Int64 and cast to uint to compare with computeCRC's result.
    /// </summary>
    public uint  CheckSum;
    /// <summary>
    /// True when CheckRaidDir found a problem for this mapping.
    /// </summary>
    public bool  Defect;
  }

  /// <summary>
  /// The length and creation time of a file as found on disk.
  /// </summary>
  struct FileEntry
  {
    /// <summary>
    /// Path relative to the folder, as built in GetFiles.
    /// </summary>
    public string FileName;
    public long   Length;
    /// <summary>
    /// Windows file time from ToFileTime.
    /// </summary>
    public long   CreationTime;
  }

  /// <summary>
  /// Carries a mapping's file name; GetMappings adds one per DBEntry in the same order, so index i
  /// of both lists is the same row.
  /// </summary>
  struct CRCEntry
  {
    public string   FileName;
    public long     Length;
    public long     ArchiveLocator;
    public uint     CheckSum;
  }
  #endregion

    /// <summary>
    /// Checks the archive folders (DicomWebArchive.dbo.JBRaidDir) against their file mappings
    /// (JBFileMappings) and records what it finds in Validation.dbo.BadImages and
    /// Validation.dbo.ArchiveOrphaned, the tables FixCorruptArchive works through.
    /// </summary>
    class CheckArchive : BaseTool
    {
        /// <summary>
        /// Native CRC over a file; the name is marshalled as UTF-16 and the size is passed as uint.
        /// </summary>
        [DllImport("libcrc.dll", CharSet = CharSet.Unicode)]
        private static extern uint computeCRC(string FileName, uint FileSize);

        /// <summary>Empty both tables and check everything afresh.</summary>
        public bool Restart = false;
        /// <summary>Remove recorded, unfixed problems whose file now checks out (restored files).</summary>
        public bool Restore = false;
        /// <summary>
        /// Compares the on-disk length with FileSizeInByte.
        /// </summary>
        public bool VerifyFileSize = false;
        /// <summary>
        /// Compares computeCRC of the file with the recorded CheckSum; a NULL checksum is compared
        /// as 0.
        /// </summary>
        public bool VerifyCheckSum = false;
        /// <summary>Open each file as DICOM, up to the pixel data.</summary>
        public bool VerifyDICOM = false;
        /// <summary>With VerifyDICOM, read the (compressed) pixel data as well.</summary>
        public bool VerifyCompress = false;

        /// <summary>
        /// One reader, reused for every file CheckFile opens.
        /// </summary>
        private DWTagRW mTagRW = new DWTagRW();
        /// <summary>
        /// mNumRestored counts both removed BadImages rows and removed orphan rows.
        /// </summary>
        private int mNumMissing, mNumWrongSize, mNumChecksum, mNumCorrupt, mNumOrphaned, mNumRestored;

        /// <summary>
        /// db goes to BaseTool; all SQL here runs on its mDB connection.
        /// </summary>
        public CheckArchive(string db)
            : base(db)
        {
        }

        private void Execute(string sql, params object[] values)
        {
            SqlCommand cmd = new SqlCommand(sql, mDB);
            cmd.CommandType = CommandType.Text;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Must run before anything writes to the two tables. With Restart, both existing tables
        /// are truncated; each one is created when missing.
        /// </summary>
        private void CreateTables()
        {
            // object_id is NULL for a missing table; the case turns that into int 0 or 1, so the
            // cast holds.
            SqlCommand cmd = new SqlCommand("select case when object_id('Validation.dbo.BadImages') is not null then 1 else 0 end", mDB);
            cmd.CommandType = CommandType.Text;
            if ((int)cmd.ExecuteScalar() == 0)
            {
                WriteLine("Creating table Validation.dbo.BadImages.");
                Execute("create table [Validation].[dbo].[BadImages] (ArchiveLocator bigint NOT NULL, [Status] varchar(16) NOT NULL, Fixed int NULL, FileCheck int NULL, OnlineCheck int NULL)");
            }
            else
            {
                if (Restart)
                    Execute("truncate table [Validation].[dbo].[BadImages]");
                // Runs on every start where BadImages exists, with or without Restart.
                SqlDataReaderUtil.EnsureDataSize64InValidationTable_Archive(mDB, "BadImages", "ArchiveLocator");
            }
            cmd = new SqlCommand("select case when object_id('Validation.dbo.ArchiveOrphaned') is not null then 1 else 0 end", mDB);
            cmd.CommandType = CommandType.Text;
            if ((int)cmd.ExecuteScalar() == 0)
            {
                WriteLine("Creating table Validation.dbo.ArchiveOrphaned.");
                Execute("create table [Validation].[dbo].[ArchiveOrphaned] (RaidDirID int NOT NULL, FileName varchar(256) NOT NULL, Fixed int NULL)");
            }
            else if (Restart)
            {
                Execute("truncate table [Validation].[dbo].[ArchiveOrphaned]");
            }
        }

        /// <summary>
        /// Records a problem once; a later run does not add the same locator and status again. A
        /// locator keeps one unfixed row: a new finding replaces it, unless that row is DELETED.
        /// </summary>
        private void AddBadImage(long locator, string status)
        {
            // Trace: locator 7 has an unfixed CHECKSUM row and MISSING is reported. There is no
            // MISSING row and no unfixed DELETED row, so the unfixed rows for 7 are deleted and
            // MISSING is inserted. A row with the same status blocks the insert even when it is
            // Fixed.
            Execute("if not exists (select 1 from Validation.dbo.BadImages where ArchiveLocator = @p0 and (Status = @p1 or (Status = 'DELETED' and Fixed is NULL))) " +
                "begin delete from Validation.dbo.BadImages where ArchiveLocator = @p0 and Fixed is NULL " +
                "insert into Validation.dbo.BadImages (ArchiveLocator, Status) values (@p0, @p1) end", locator, status);
        }

        /// <summary>
        /// The files below a folder, keyed by their path relative to it with '\' separators, as
        /// JBFileMappings.FileName holds them.
        /// </summary>
        private Dictionary<string, FileEntry> GetFiles(string folder)
        {
            // Case-insensitive, so a disk name that differs only in case from the mapping still
            // matches.
            Dictionary<string, FileEntry> files = new Dictionary<string, FileEntry>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                FileInfo fi = new FileInfo(path);
                FileEntry fe = new FileEntry();
                // Example: folder "\\srv\r1" and path "\\srv\r1\ab\c.dcm" give "ab\c.dcm". The
                // trim drops the separator whether or not the folder ends with one.
                fe.FileName = path.Substring(folder.Length).TrimStart('/', '\\').Replace('/', '\\');
                fe.Length = fi.Length;
                fe.CreationTime = fi.CreationTime.ToFileTime();
                // A second name equal apart from case overwrites the first instead of throwing.
                files[fe.FileName] = fe;
            }
            return files;
        }

        /// <summary>
        /// Returns the size and checksum rows and fills names in parallel; CheckRaidDir pairs them
        /// by index.
        /// </summary>
        private List<DBEntry> GetMappings(int raidDirID, List<CRCEntry> names)
        {
            List<DBEntry> entries = new List<DBEntry>();
            SqlCommand cmd = new SqlCommand("select FileMappingID, FileName, FileSizeInByte, Checksum from DicomWebArchive.dbo.JBFileMappings where RaidDirID = @RaidDirID", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@RaidDirID", raidDirID);
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    DBEntry entry = new DBEntry();
                    // GetInt64or32 accepts the column in either integer width.
                    entry.ArchiveLocator = SqlDataReaderUtil.GetInt64or32(reader, 0);
                    // A size beyond Int32 range makes Convert.ToInt32 throw OverflowException.
                    entry.FileSizeInByte = reader.IsDBNull(2) ? -1 : Convert.ToInt32(reader[2]);
                    entry.CheckSum = reader.IsDBNull(3) ? 0 : (uint)Convert.ToInt64(reader[3]);
                    entries.Add(entry);
                    CRCEntry name = new CRCEntry();
                    name.FileName = reader.GetString(1);
                    name.ArchiveLocator = entry.ArchiveLocator;
                    name.CheckSum = entry.CheckSum;
                    names.Add(name);
                }
            }
            return entries;
        }

        /// <summary>
        /// Returns the problem with one mapped file, or null when it checks out.
        /// </summary>
        private string CheckFile(string path, DBEntry entry, FileEntry file)
        {
            if (VerifyFileSize && file.Length != entry.FileSizeInByte)
                return "WRONG SIZE";
            if (VerifyCheckSum && computeCRC(path, (uint)file.Length) != entry.CheckSum)
                return "CHECKSUM";
            if (VerifyDICOM)
            {
                try
                {
                    // The second argument is true unless VerifyCompress, which keeps reading short
                    // of the pixel data. Any exception from Open or Close counts as CORRUPT.
                    mTagRW.Open(path, !VerifyCompress);
                    mTagRW.Close(false);
                }
                catch (Exception)
                {
                    return "CORRUPT";
                }
            }
            return null;
        }

        /// <summary>
        /// An unreachable folder is skipped, leaving its recorded rows untouched. Each mapping
        /// removes its file from the disk list, so whatever is left over afterwards has no mapping.
        /// </summary>
        private void CheckRaidDir(int raidDirID, string raidPath)
        {
            if (!Directory.Exists(raidPath))
            {
                WriteLine("Cannot reach " + raidPath + ", skipped.");
                return;
            }
            WriteLine("Checking " + raidPath);
            Dictionary<string, FileEntry> files = GetFiles(raidPath);
            List<CRCEntry> names = new List<CRCEntry>();
            List<DBEntry> entries = GetMappings(raidDirID, names);
            for (int i = 0; i < entries.Count; i++)
            {
                CheckPause();
                DBEntry entry = entries[i];
                FileEntry file;
                string status;
                if (!files.TryGetValue(names[i].FileName, out file))
                {
                    status = "MISSING";
                    mNumMissing++;
                }
                else
                {
                    // If two mappings name the same file, the second finds it already removed and
                    // is recorded MISSING.
                    files.Remove(names[i].FileName);
                    status = CheckFile(raidPath + @"\" + names[i].FileName, entry, file);
                    if (status == "WRONG SIZE") mNumWrongSize++;
                    if (status == "CHECKSUM") mNumChecksum++;
                    if (status == "CORRUPT") mNumCorrupt++;
                }
                // null means the file exists and passed every enabled check.
                entry.Defect = status != null;
                if (entry.Defect)
                {
                    AddBadImage(entry.ArchiveLocator, status);
                }
                else if (Restore)
                {
                    // only a problem this run's checks cover is known to be gone
                    SqlCommand cmd = new SqlCommand("delete from Validation.dbo.BadImages where ArchiveLocator = @ArchiveLocator and Fixed is NULL and (Status = 'MISSING' " +
                        "or (Status = 'WRONG SIZE' and @Size = 1) or (Status = 'CHECKSUM' and @CheckSum = 1) or (Status = 'CORRUPT' and @DICOM = 1))", mDB);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@ArchiveLocator", entry.ArchiveLocator);
                    // The flags stop a run from clearing statuses it did not re-test. For example,
                    // with only VerifyFileSize set, MISSING and WRONG SIZE rows are cleared, but
                    // CHECKSUM and CORRUPT rows stay. DELETED is never cleared here.
                    cmd.Parameters.AddWithValue("@Size", VerifyFileSize ? 1 : 0);
                    cmd.Parameters.AddWithValue("@CheckSum", VerifyCheckSum ? 1 : 0);
                    cmd.Parameters.AddWithValue("@DICOM", VerifyDICOM ? 1 : 0);
                    // Adds the number of rows the delete removed.
                    mNumRestored += cmd.ExecuteNonQuery();
                }
            }
            // What is left on disk has no mapping.
            foreach (FileEntry orphan in files.Values)
            {
                // Any existing row for the name, fixed or not, prevents a duplicate. The counter
                // still includes orphans that were already recorded.
                Execute("if not exists (select 1 from Validation.dbo.ArchiveOrphaned where RaidDirID = @p0 and FileName = @p1) " +
                    "insert into Validation.dbo.ArchiveOrphaned (RaidDirID, FileName) values (@p0, @p1)", raidDirID, orphan.FileName);
                mNumOrphaned++;
            }
            if (Restore)
            {
                // an orphan that is gone, or has a mapping by now, is no longer one
                SqlCommand cmd = new SqlCommand("select FileName from Validation.dbo.ArchiveOrphaned where RaidDirID = @RaidDirID and Fixed is NULL", mDB);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@RaidDirID", raidDirID);
                // Names are collected first so the reader is closed before Execute runs another
                // command on the same connection.
                List<string> recorded = new List<string>();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        recorded.Add(reader.GetString(0));
                }
                foreach (string name in recorded)
                {
                    // files now holds only unmapped disk files, so a recorded name absent from it
                    // is either gone or mapped.
                    if (!files.ContainsKey(name))
                    {
                        Execute("delete from Validation.dbo.ArchiveOrphaned where RaidDirID = @p0 and FileName = @p1 and Fixed is NULL", raidDirID, name);
                        mNumRestored++;
                    }
                }
            }
            WriteLine(string.Format("{0} mappings checked", entries.Count));
        }

        /// <summary>
        /// Mappings that no image refers to any more belong to deleted images.
        /// </summary>
        private void FindDeleted()
        {
            // Covers mappings in every folder, including unreachable ones. It picks those whose
            // FileMappingID matches no Image.ArchiveLocator and that have no DELETED row yet.
            SqlCommand cmd = new SqlCommand("select F.FileMappingID from DicomWebArchive.dbo.JBFileMappings F " +
                "where not exists (select 1 from DicomWebDB.dbo.Image I where I.ArchiveLocator = F.FileMappingID) " +
                "and not exists (select 1 from Validation.dbo.BadImages B where B.ArchiveLocator = F.FileMappingID and B.Status = 'DELETED')", mDB);
            cmd.CommandType = CommandType.Text;
            // Collected first so the reader is closed before AddBadImage issues its own commands.
            List<long> deleted = new List<long>();
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    deleted.Add(SqlDataReaderUtil.GetInt64or32(reader, 0));
            }
            foreach (long locator in deleted)
                AddBadImage(locator, "DELETED");
            // Counts only mappings newly marked this run.
            WriteLine(string.Format("{0} mappings of deleted images", deleted.Count));
        }

        public void run()
        {
            CreateTables();
            List<KeyValuePair<int, string>> raidDirs = new List<KeyValuePair<int, string>>();
            // Read in full before any folder is checked, so this reader is closed while
            // CheckRaidDir runs its queries.
            SqlCommand cmd = new SqlCommand("select RaidDirID, RaidUNCPath from DicomWebArchive.dbo.JBRaidDir order by RaidDirID", mDB);
            cmd.CommandType = CommandType.Text;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    raidDirs.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
            }
            foreach (KeyValuePair<int, string> raidDir in raidDirs)
            {
                CheckRaidDir(raidDir.Key, raidDir.Value);
            }
            // Runs after the folder checks, so AddBadImage replaces their unfixed findings with
            // DELETED.
            FindDeleted();
            // The restored count is appended only with Restore.
            WriteLine(string.Format("{0} missing, {1} wrong size, {2} wrong checksum, {3} corrupt, {4} orphaned files{5}",
                mNumMissing, mNumWrongSize, mNumChecksum, mNumCorrupt, mNumOrphaned,
                Restore ? string.Format(", {0} restored", mNumRestored) : ""));
            WriteLine("Done.");
        }
    }
}
