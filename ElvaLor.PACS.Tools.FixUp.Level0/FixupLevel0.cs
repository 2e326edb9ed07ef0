/*
 * Scans the Level0 folders of a DICOM image store and decides, for each file, whether the database
 * still needs that local copy. run reads the configured Level0Folder and each storage volume's
 * Level0 subfolder, and FindFiles walks each folder that exists with the Win32 find calls. Files
 * written more than six hours ago go to CheckFileInLevel0, which reads the SOP Instance UID and
 * checks it against the Image and RoutingObject tables. Files it judges orphaned are deleted or
 * moved to an "orphaned" subfolder, and files missing from the database go to "unknown"; a dry run
 * only counts them. After that, checkImageCompressionLevelTable counts CompressionLevel 0 rows
 * whose Level0 file is gone, and removes them in delete mode. The counters are shared by all
 * folders and are never reset.
 */
using System;
using System.CommandLine.Parsing;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using MilaRen.DicomWeb.cmpDWTagRW;
using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.Level0
{
    class FixupLevel0
    {
        // DB connection
        private SqlConnection mDB;
        /// <summary>
        /// A second connection is needed because CheckFileInLevel0 queries RoutingObject while a
        /// reader on mDB is still open, and this connection string does not enable multiple active
        /// result sets.
        /// </summary>
        private SqlConnection mDB2; // used to resolve SOPinstancekey to Path

        // root paths of storage volumes
        private List<String> mImageRoots;

        // DICOM Web tagWriter
        private DWTagRW mMergeTagRW;

        // counters
        private int mNumDeleted = 0;
        /// <summary>
        /// These are running totals across every scanned folder, reported by Info; in a dry run
        /// they count what would have happened.
        /// </summary>
        private int mNumUnknown = 0;
        private int mNumOrphaned = 0;

        // Delete only moves the file to orphaned folder
        private bool mDryRun = false;
        /// <summary>
        /// Also gates the row deletions in checkImageCompressionLevelTable, which happen only when
        /// this is true and mDryRun is false.
        /// </summary>
        private bool mDelete = false;

        /// <summary>
        /// Set only when the DicomWebConfig value is non-empty; checkImageCompressionLevelTable
        /// prefers it over the volume share paths.
        /// </summary>
        private string mLevel0Folder;

        // Buffer sizes for WIN32_FIND_DATA
        public const Int32 MAX_PATH = 260;
        /// <summary>
        /// These sizes must match the fixed-length character arrays of the native structure, or
        /// marshalling shifts the fields.
        /// </summary>
        public const Int32 MAX_ALTERNATE = 14;

        // P/Invoke stuff for file search
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr FindFirstFile(
         string lpFileName, out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool FindNextFile(IntPtr hFindFile,
         out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", SetLastError = true)]
        static extern bool FindClose(IntPtr hFindFile);
        [DllImport("kernel32", SetLastError = true)]
        static extern bool GetSystemTimeAsFileTime(out FILETIME systime);

        /// <summary>
        /// Holds a 64-bit count of 100-nanosecond intervals since 1601, split into low and high
        /// 32-bit halves.
        /// </summary>
        public struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Sequential Unicode layout matches the wide-character form of the native structure that
        /// the CharSet.Unicode imports fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
            public string cAlternate;
        }

        /// <summary>
        /// Both connections are opened here, so a connection failure throws out of the constructor
        /// before any scanning.
        /// </summary>
        public FixupLevel0(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
            mDB2 = ConnectDB(databaseServer);
        }

        TextWriter mLog = Console.Out;

        public bool DryRun
        {
            get { return mDryRun; }
            set { mDryRun = value; }
        }

        public bool DeleteMode
        {
            get { return mDelete; }
            set { mDelete = value; }
        }

        /// <summary>
        /// Connects to DicomWebDB with Windows integrated security; on failure it logs and
        /// rethrows, and the password hint is printed only when the server is not the local ".".
        /// </summary>
        private SqlConnection ConnectDB(string server)
        {
            SqlConnection db = new SqlConnection("Server=" + server + ";Database=DicomWebDB;integrated security=SSPI");
            try
            {
                db.Open();
            }
            catch (Exception e)
            {
                WriteLine("Error: Can't connect to server " + server);
                if (server != ".")
                {
                    WriteLine("Make sure administrator password is the same on all servers.");
                }
                throw;
            }
            return db;
        }

        /// <summary>
        /// Flushing after each line keeps the progress output current when it is redirected.
        /// </summary>
        private void WriteLine(string msg)
        {
            mLog.WriteLine(msg);
            mLog.Flush();
        }

        /// <summary>
        /// When mDelete is off the file goes into an "orphaned" folder beside it, e.g.
        /// C:\vol\Level0\abc becomes C:\vol\Level0/orphaned\abc; a first failed move creates the
        /// folder and retries, and a second failure propagates.
        /// </summary>
        private void Delete(string file)
        {
            if (mDelete)
            {
                File.Delete(file);
                mNumDeleted += 1;
            }
            else
            {
                // move file to orphaned folder
                int pos = file.LastIndexOf('\\');
                string folder = file.Substring(0, pos) + "/orphaned";
                string newFile = folder + file.Substring(pos);
                try
                {
                    File.Move(file, newFile);
                    mNumOrphaned += 1;
                }
                catch (Exception ex)
                {
                    // create folder add
                    Directory.CreateDirectory(folder);
                    File.Move(file, newFile);
                    mNumOrphaned += 1;
                }
            }
        }

        /// <summary>
        /// Uses the same move-then-create-and-retry pattern as Delete, but into an "unknown"
        /// folder, and always moves regardless of mDelete.
        /// </summary>
        private void MoveToUnknown(string file)
        {
            // move file to 'unknown' folder
            int pos = file.LastIndexOf('\\');
            string folder = file.Substring(0, pos) + "/unknown";
            string newFile = folder + file.Substring(pos);
            try
            {
                File.Move(file, newFile);
                mNumUnknown += 1;
            }
            catch (Exception ex)
            {
                // create folder add
                Directory.CreateDirectory(folder);
                File.Move(file, newFile);
                mNumUnknown += 1;
            }
        }

        /// <summary>
        /// Collects the folders first, then scans them all, then checks the compression table;
        /// mImageRoots is rebuilt on every call.
        /// </summary>
        public void run()
        {
            List<String> folders = new List<string>();

            mImageRoots = new List<string>();

            SqlCommand cmd = new SqlCommand("select value from DicomWebConfig where Name = 'Level0Folder'", mDB);
            cmd.CommandType = CommandType.Text;
            SqlDataReader r = cmd.ExecuteReader();
            // Only the first config row is used; a NULL or empty value adds no folder.
            if (r.Read() && !r.IsDBNull(0))
            {
                string level0Folder = r[0].ToString();
                if (!String.IsNullOrEmpty(level0Folder))
                {
                    folders.Add(level0Folder);
                    mLevel0Folder = level0Folder;
                }
            }
            r.Close();

            cmd = new SqlCommand("select LocalName from StorageVolumes", mDB);
            cmd.CommandType = CommandType.Text;
            r = cmd.ExecuteReader();
            while (r.Read())
            {
                if (!r.IsDBNull(0))
                {
                    // Each volume's root is kept separately in mImageRoots for checkTrashFolder
                    // lookups.
                    folders.Add(r[0].ToString() + "\\Level0");
                    mImageRoots.Add(r[0].ToString());
                }
            }
            r.Close();

            // One tag reader is created lazily and reused for every file, opened and closed per
            // file.
            if(mMergeTagRW == null)
            {
                mMergeTagRW = new DWTagRW();
            }

            for (int i = 0; i < folders.Count; i++)
            {
                // Folders that do not exist are skipped without a message.
                if (Directory.Exists(folders[i]))
                {
                    FindFiles(folders[i]);
                }
            }

            checkImageCompressionLevelTable();

            WriteLine("Done.");
        }


        /// <summary>
        /// Only non-zero counters are appended, e.g. i = 400 with three unknown files gives "400
        /// files checked, 3 unknown".
        /// </summary>
        private void Info(int i)
        {
            string msg = String.Format("{0} files checked", i);
            if (mNumUnknown > 0)
                msg += String.Format(", {0} unknown", mNumUnknown);
            if (mNumDeleted > 0)
                msg += String.Format(", {0} deleted", mNumDeleted);
            if (mNumOrphaned > 0)
                msg += String.Format(", {0} orphaned", mNumOrphaned);
            WriteLine(msg);
        }


        /// <summary>
        /// The scan is not recursive; directory entries, including the orphaned and unknown
        /// folders, are skipped.
        /// </summary>
        private void FindFiles(string folder)
        {
            mLog.WriteLine("Checking files in " + folder);
            int i = 0;
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            WIN32_FIND_DATA findData;
            FILETIME systemTime;
            GetSystemTimeAsFileTime(out systemTime);
            // Dividing the 100 ns tick count by 10,000,000 gives seconds since 1601, and
            // subtracting 11644473600 seconds shifts it to Unix seconds, the same scale as ftime
            // below.
            ulong systime = ((Convert.ToUInt64(systemTime.dwHighDateTime) << 32) + systemTime.dwLowDateTime) / 10000000 - 11644473600;
            IntPtr findHandle = FindFirstFile(folder + "\\*", out findData);
            // A failed search throws, which aborts run and every remaining folder.
            if (findHandle == INVALID_HANDLE_VALUE)
            {
                mLog.WriteLine("Error: Cannot get files in {0}, terminating...", folder);
                throw new ApplicationException("FindFirstFile() failed");
            }
            try
            {
                do
                {
                    if ((findData.dwFileAttributes & System.IO.FileAttributes.Directory) == 0)
                    {
                        // Progress is printed on every 200th file, and once more after the loop.
                        if ((++i % 200) == 0)
                            Info(i);
                        string file = folder;
                        file += "\\";
                        file += findData.cFileName;
                        ulong ftime = ((Convert.ToUInt64(findData.ftLastWriteTime.dwHighDateTime) << 32) + findData.ftLastWriteTime.dwLowDateTime) / 10000000 - 11644473600;
                        // Files written within the last 21600 seconds (six hours) are left alone;
                        // e.g. an age of 10000 s fails the test and logs "(166 min)".
                        if (systime > ftime + 21600)
                        {
                            CheckFileInLevel0(file);
                        }
                        else
                        {
                            mLog.WriteLine("File {0} too new ({1} min)", findData.cFileName, (Convert.ToInt64(systime) - Convert.ToInt64(ftime)) / 60);
                        }
                    }
                } while (FindNextFile(findHandle, out findData));
            }
            finally
            {
                // Closed also when CheckFileInLevel0 throws.
                FindClose(findHandle);
            }
            Info(i);
            WriteLine("Done.");
        }


        /// <summary>
        /// Reads tag (0008,0018), the DICOM SOP Instance UID, then uses the Image row to keep,
        /// orphan or move the file; any failure to read the UID leaves the file in place.
        /// </summary>
        private void CheckFileInLevel0(string file)
        {
            int vr;
            int length;
            int element = 0x0018;
            int group = 0x0008;
            string sopInstanceUID = null;

            try
            {
                // If the file cannot be opened it is logged and left untouched.
                mMergeTagRW.Open(file, true);
            }
            catch (Exception fe)
            {
                WriteLine(string.Format("Can't open {0}: {1}", file, fe.Message));
                return;
            }

            try
            {
                if (mMergeTagRW.GetTagInfo(group, element, out vr, out length))
                {
                    bool found;
                    sopInstanceUID = mMergeTagRW.GetFirstTagValue(group, element, out found);
                }
                else
                {
                    WriteLine("Could not read SOPInstanceUID");
                }
            }
            catch (Exception e)
            {
                WriteLine(string.Format("Could not read SOPInstanceUID: {0}", e.Message));
            }

            // Reached even when reading the tag threw, because that exception is caught above.
            mMergeTagRW.Close(false);

            if (String.IsNullOrEmpty(sopInstanceUID))
                return;

            SqlCommand cmd = new SqlCommand("select MigrationState, RoutingState, ArchiveLocator, SOPInstanceKey from Image " +
                " where SOPInstanceUID=@SOPInstanceUID", mDB);

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@SOPInstanceUID", SqlDbType.VarChar).Value = sopInstanceUID;
            SqlDataReader r = null;
            try
            {
                r = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                WriteLine(string.Format("Lookup failed for SPOInstanceUID {0}", sopInstanceUID));
                // A lookup failure is rethrown and ends the whole run, unlike per-file read
                // errors.
                throw;
            }
            if (r.Read())
            {
                int migrationState = r.GetByte(0);
                int routingState = r.GetByte(1);
                long locator = r.IsDBNull(2) ? (-1) : r.GetInt64or32(2);
                long imageKey = r.GetInt64or32(3);
                bool orphaned = true;

                // MigrationState 2 keeps the file as an orphan candidate, as does 1 with a
                // non-NULL ArchiveLocator; 0, any other value, or 1 with NULL locator keep the
                // file.
                if (migrationState != 2)
                {
                    if (migrationState == 1)
                    {
                        if (locator < 0)
                        {
                            WriteLine(string.Format("ArchiveLocator is NULL for file with SOPInstanceUID {0}", sopInstanceUID));
                            orphaned = false;
                        }
                    }
                    else if (migrationState == 0)
                    {
                        WriteLine(string.Format("File with SOPInstanceUID {0} not yet archived", sopInstanceUID));
                        orphaned = false;
                    }
                    else
                    {
                        WriteLine(string.Format("MigrationState for file SOPInstanceUID {0} is {1}", sopInstanceUID, migrationState));
                        orphaned = false;
                    }
                }

                // With RoutingState 0 the candidate becomes orphaned again only if RoutingObject
                // names a different file name whose path exists; any other RoutingState keeps the
                // earlier decision.
                if (orphaned && routingState == 0)
                {
                    orphaned = false;
                    using (SqlCommand cmd2 = new SqlCommand("select FilePath from RoutingObject where SOPInstanceKey=@SOPInstanceKey", mDB2))
                    {
                        cmd2.CommandType = CommandType.Text;
                        cmd2.Parameters.AddWithValue("SOPInstanceKey", imageKey);
                        SqlDataReader r2 = cmd2.ExecuteReader();
                        if (r2.Read())
                        {
                            string path = r2.GetString(0);
                            if (!String.IsNullOrEmpty(path))
                            {
                                // Separators are normalized before comparing, and Substring keeps
                                // the leading backslash, so "\name" is compared with "\name".
                                path = path.Replace('/', '\\');
                                int pos = path.LastIndexOf('\\');
                                int pos2 = file.LastIndexOf('\\');
                                if (pos > 0 && pos2 > 0 && path.Substring(pos) != file.Substring(pos2) && File.Exists(path))
                                {
                                    orphaned = true;
                                }
                            }
                        }
                        r2.Close();
                    }
                }

                if (orphaned)
                {
                    // A dry run only counts the orphan; otherwise Delete updates the deleted or
                    // orphaned counter itself.
                    if (!mDryRun)
                    {
                        Delete(file);
                    }
                    else
                    {
                        mNumOrphaned += 1;
                    }
                }

                r.Close();
            }
            else
            {
                // The reader is closed before the file is moved; in a dry run the file is only
                // counted as unknown.
                r.Close();
                WriteLine(string.Format("File with SOPInstanceUID {0} not in database.", sopInstanceUID));
                if (!mDryRun)
                {
                    MoveToUnknown(file);
                }
                else
                {
                    mNumUnknown += 1;
                }
            }
        }


        /// <summary>
        /// Builds \Trash\yyyy\MM\dd\name from the file's local last-write time and returns true if
        /// that path exists under any image root; mImageRoots must already be filled by run.
        /// </summary>
        private bool checkTrashFolder(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            DateTime dt = fileInfo.LastWriteTime;
            string trashFileName = @"\Trash\" + dt.ToString(@"yyyy\\MM\\dd") + @"\" + fileInfo.Name;
            for (int i = 0; i < mImageRoots.Count; i++)
            {
                if (File.Exists(mImageRoots[i] + trashFileName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For every CompressionLevel 0 row it rebuilds the expected Level0 file path and collects
        /// the keys whose file is missing, then deletes those rows only in delete mode outside a
        /// dry run.
        /// </summary>
        private void checkImageCompressionLevelTable()
        {
            WriteLine("Checking ImageCompressionLevel table");
            List<long> orphanedKeys = new List<long>();
            SqlCommand cmd = new SqlCommand(
            "select C.SOPInstanceKey, '\\\\' + V.HostName + '\\' + V.ShareName, I.SOPInstanceUID as FileName, I.Suffix from ImageCompressionLevel C join Image I on I.SOPInstanceKey = C.SOPInstanceKey join StorageVolumes V on V.VolumeId = I.VolumeId where C.CompressionLevel = 0",
                mDB);
            cmd.CommandType = CommandType.Text;
            SqlDataReader r = null;
            try
            {
                r = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                WriteLine("Cannot read ImageCompressionLevel table.\n" + e.Message);
                throw;
            }
            while (r.Read())
            {
                long SOPInstanceKey = r.GetInt64or32(0);
                // this may fail if the local storage of a volume has moved. We rely on the Level0Folder in this case
                string fileName = mLevel0Folder;
                if (String.IsNullOrEmpty(fileName))
                {
                    fileName = r[1].ToString();
                    fileName += @"\Level0";
                }
                fileName += @"\";
                fileName += r[2].ToString();
                fileName += "_";
                fileName += r[3].ToString();
                if (!File.Exists(fileName))
                {
                    orphanedKeys.Add(SOPInstanceKey);
                }
            }
            r.Close();
            // Keys are gathered first because the reader on mDB must be closed before the delete
            // command can run on the same connection.
            int orphanedCount = orphanedKeys.Count;
            // remove from DB
            if(orphanedCount > 0 && mDelete && !mDryRun)
            {
                WriteLine(String.Format("Found {0} orphaned image(s) in ImageCompressionLevel table, deleting...", orphanedCount));
            }
            else
            {
                WriteLine(String.Format("Found {0} orphaned image(s) in ImageCompressionLevel table", orphanedCount));
            }
            cmd = new SqlCommand("delete ImageCompressionLevel where SOPInstanceKey=@SOPInstanceKey and CompressionLevel = 0", mDB);
            cmd.CommandType = System.Data.CommandType.Text;
            // One parameterized command is reused, with only the key value changing per row.
            SqlParameter keyParam = cmd.Parameters.Add("SOPInstanceKey", SqlDbType.BigInt);
            // A dry run, or a run without delete mode, stops here after counting, so nothing is
            // removed from the table.
            if (mDryRun || !mDelete)
            {
                return;
            }
            for (int i = 0; i < orphanedCount; i++)
            {
                keyParam.Value = orphanedKeys[i];
                cmd.ExecuteNonQuery();
            }
        }

    }
}
