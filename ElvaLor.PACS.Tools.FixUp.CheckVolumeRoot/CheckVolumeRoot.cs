/*
 * Reconciles the .exm volume files on each storage volume with the Volume records in the
 * DicomWebDB database. The constructor opens the connection and probes the schema to set
 * post7_1_14, which picks whether Series rows are matched through SeriesKey or SeriesInstanceUID.
 * run builds one root path per StorageVolumes3D row, lists each reachable root's files into a
 * dictionary with GetVolumeFiles, then hands it to checkVolumeRootFolder. That method removes
 * every registered name from the dictionary, so what remains is orphaned files to move or delete,
 * while records without a file become missing volumes to purge. DryRun only reports; the shared
 * counters are reset for each root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data;


namespace ElvaLor.PACS.Tools.FixUp.CheckVolumeRoot
{
    class CheckVolumeRoot
    {
        /// <summary>
        /// Opened once in the constructor and reused by every query for the life of the object.
        /// </summary>
        SqlConnection mDB;

        /// <summary>
        /// Indexed in parallel with the volume ids read in run; the int values in the file
        /// dictionaries are indexes into this list.
        /// </summary>
        List<string> mVolumeRoots;
        /// <summary>
        /// These three counters are reset at the start of each checkVolumeRootFolder call, so
        /// totals are per volume root, not per run.
        /// </summary>
        int mNumMissing;
        int mNumDeleted;
        int mNumCorrupt;
        bool mDryRun;
        bool mDelete;

        /// <summary>
        /// Set once in run to ten minutes before start; files created later are kept and records
        /// inserted later are not counted as missing.
        /// </summary>
        DateTime mMaxAge;
        /// <summary>
        /// True only when VolSeries has both StudyKey and SeriesKey and VolImage has
        /// SOPInstanceKey; otherwise the SQL joins on SeriesInstanceUID.
        /// </summary>
        bool post7_1_14;

        #region file search API calls

        /// <summary>
        /// Sequential Unicode layout so the marshaller fills the fixed-size name buffers of
        /// MAX_PATH and MAX_ALTERNATE characters from the wide find functions.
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
        public struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }
        public const int MAX_PATH = 260;
        public const int MAX_ALTERNATE = 14;

        /// <summary>
        /// SetLastError lets GetVolumeFiles read the failure code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FindClose(IntPtr hFindFile);
        #endregion

        /// <summary>
        /// readFileHeader treats 0 as corrupt and a negative result as undetermined but not
        /// corrupt.
        /// </summary>
        [DllImport("libcrc.dll", CharSet = CharSet.Unicode)]
        private static extern int verifyVolumeFile(string FileName);
        /// <summary>
        /// When true, each registered file that also exists on disk has its header verified.
        /// </summary>
        public bool Verify = false;
        #region construction and options
        TextWriter mLog = Console.Out;

        /// <summary>
        /// Throws if the connection fails. The probe returns one row; if none came back, post7_1_14
        /// would stay false.
        /// </summary>
        public CheckVolumeRoot(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
            SqlCommand cmd = new SqlCommand(@"Declare @VolSeriesTableID int Set @VolSeriesTableID = (select id from sysobjects where (name = N'VolSeries')) Declare @VolImageTableID int Set @VolImageTableID = (select id from sysobjects where (name = N'VolImage')) if exists (select * from syscolumns where (name = N'StudyKey') and (id = @VolSeriesTableID))     and exists (select * from syscolumns where (name = N'SeriesKey') and (id = @VolSeriesTableID))     and exists (select * from syscolumns where (name = N'SOPInstanceKey') and (id = @VolImageTableID)) begin     select 1 as 'Post 7.1.14' end else begin     select 0 as 'Post 7.1.14' end", mDB);
            cmd.CommandType = CommandType.Text;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    post7_1_14 = reader.GetInt32(0) == 1;
                }
            }
        }

        /// <summary>
        /// When set, checkVolumeRootFolder changes neither files nor database records, whatever
        /// DeleteMode says.
        /// </summary>
        public bool DryRun
        {
            get { return mDryRun; }
            set { mDryRun = value; }
        }

        /// <summary>
        /// Only chooses between deleting orphans and moving them into an orphaned subfolder; has no
        /// effect on database cleanup.
        /// </summary>
        public bool DeleteMode
        {
            get { return mDelete; }
            set { mDelete = value; }
        }
        #endregion

        /// <summary>
        /// Uses Windows integrated authentication; the error is logged and rethrown, so the
        /// constructor fails too. The password hint is printed only for a server other than ".".
        /// </summary>
        SqlConnection ConnectDB(string server)
        {
            SqlConnection db = new SqlConnection($"Server={server};Database=DicomWebDB;integrated security=SSPI");
            try
            {
                db.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to server " + server);
                if (server != ".")
                    WriteLine("Make sure administrator password is the same on all servers.");
                throw;
            }
            return db;
        }
        /// <summary>
        /// Flushes after every line so progress shows at once during long scans.
        /// </summary>
        private void WriteLine(string msg)
        {
            mLog.WriteLine(msg);
            mLog.Flush();
        }

        /// <summary>
        /// Files created after mMaxAge are skipped and not counted. The counter rises even when the
        /// file has already vanished, since the existence check only guards the call.
        /// </summary>
        void Delete(string file)
        {
            FileInfo fi = new FileInfo(file);
            if (fi.CreationTime > mMaxAge)
            {
                WriteLine(string.Format("File {0} too new, keeping it.", file));
                return;
            }

            if (mDelete)
            {
                if (File.Exists(file))
                    File.Delete(file);
                mNumDeleted++;
                return;
            }
            // otherwise move file to orphaned subdir
            int i = file.LastIndexOf('\\');

            string dir = file.Substring(0, i) + "/orphaned";
            string newfile = dir + file.Substring(i);
            // move file, in case of exception create the folder then try again
            try
            {
                if (File.Exists(file))
                    File.Move(file, newfile);
                mNumDeleted++;
            }
            catch (Exception)
            {
                // The first move fails when the orphaned folder does not exist yet; it is created
                // and the move retried, and a second failure propagates out of run.
                Directory.CreateDirectory(dir);
                if (File.Exists(file))
                    File.Move(file, newfile);
                mNumDeleted++;
            }
        }

        public void run()
        {
            // Fixed once for the whole run, so every root uses the same age cutoff.
            mMaxAge = DateTime.Now.AddMinutes(-10);

            mVolumeRoots = new List<string>();
            List<int> volumeRootIds = new List<int>();

            SqlCommand cmd = new SqlCommand("select HostName, LocalName, ShareName, VolumeId from StorageVolumes3D", mDB);
            cmd.CommandType = CommandType.Text;
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string hostname = reader[0].ToString();
                string localname = reader[1].ToString();
                string share = reader[2].ToString();
                int id = reader.GetInt32(3);

                // Case-insensitive host match: a volume on this machine is read through LocalName,
                // any other through its \\host\share UNC path.
                if (string.Compare(Environment.MachineName, hostname, true) == 0)
                    mVolumeRoots.Add(localname);
                else
                    mVolumeRoots.Add(@"\\" + hostname + @"\" + share);
                // Kept in step with mVolumeRoots so index i ties a root path to its VolumeId.
                volumeRootIds.Add(id);
            }
            reader.Close();

            for(int i = 0; i < mVolumeRoots.Count; i++)
            {
                // Roots that cannot be reached are skipped with no message.
                if (Directory.Exists(mVolumeRoots[i]))
                {
                    // A fresh dictionary per root, so every value in it equals i.
                    Dictionary<string, int> volumeFiles = new Dictionary<string, int>();
                    GetVolumeFiles(mVolumeRoots[i], volumeFiles, i);
                    checkVolumeRootFolder(volumeRootIds[i], volumeFiles);
                    WriteLine(string.Format("Done with folder {0}.\n", mVolumeRoots[i]));
                }
            }

            WriteLine("Done.");
        }

        /// <summary>
        /// i is cumulative across pages, so each call prints the running total for the current
        /// root; the label for the count follows the current mode.
        /// </summary>
        private void Info(int i)
        {
            string s = string.Format("{0} files checked", i);
            if (mNumMissing > 0)
                s += string.Format(", {0} missing", mNumMissing);
            if (mNumDeleted > 0)
            {
                if (mDryRun)
                    s += string.Format(", {0} orphaned", mNumDeleted);
                else if (mDelete)
                    s += string.Format(", {0} deleted", mNumDeleted);
                else
                    s += string.Format(", {0} moved", mNumDeleted);
            }
            WriteLine(s);
        }

        /// <summary>
        /// Lists only top-level *.exm files, not subfolders, keyed by bare file name with the
        /// default case-sensitive comparer, so names must match the database FileName exactly. On a
        /// duplicate name the first entry is kept and the clash logged.
        /// </summary>
        private void GetVolumeFiles(string folder, Dictionary<string, int> dict, int volumeIdx)
        {
            WriteLine(string.Format("Searching volume files in {0}...", folder));

            IntPtr INVALID_HANDLE_VALUE = new System.IntPtr(-1);
            WIN32_FIND_DATA findData;
            IntPtr hFile = FindFirstFile(folder + @"\*.exm", out findData);
            if (hFile == INVALID_HANDLE_VALUE)
            {
                // ERROR_FILE_NOT_FOUND: the folder holds no volume file, so there is nothing to list.
                if (Marshal.GetLastWin32Error() == 2)
                    return;
                mLog.WriteLine("Error: Cannot get files in {0}, terminating...", folder);
                throw new ApplicationException("FindFirstFile() failed");
            }
            try
            {
                // do-while because FindFirstFile has already returned the first entry.
                do
                {
                    if ((findData.dwFileAttributes & FileAttributes.Directory) == 0) // get files only
                    {
                        string filename = findData.cFileName;

                        try
                        {
                            dict.Add(filename, volumeIdx);
                        }
                        catch (ArgumentException)
                        {
                            mLog.WriteLine("File " + filename + " already exists!");
                        }
                    }
                }
                while (FindNextFile(hFile, out findData));
            }
            finally
            {
                // Closes the search handle even if adding or logging throws.
                FindClose(hFile);
            }
        }

        /// <summary>
        /// The Series update must run before VolSeries is deleted, since its subquery reads
        /// VolSeries; VolImage and VolSeries rows go before their Volume row.
        /// </summary>
        void DeleteMissingVolumes(List<int> keys)
        {
            WriteLine("Deleting missing volumes...");

            string stmt = string.Empty;
            if (post7_1_14)
            {
                stmt = "update Series set TotalImageCount=0 where SeriesKey in (select SeriesKey from VolSeries where VolumeKey=@Volumekey); ";
            }
            else
            {
                stmt = "update Series set TotalImageCount=0 where SeriesInstanceUID in (select SeriesInstanceUID from VolSeries where VolumeKey=@Volumekey); ";
            }

            stmt += "delete VolImage where Volumekey = @Volumekey;";
            stmt += "delete VolSeries where Volumekey=@Volumekey;";
            stmt += "delete Volume where Volumekey=@Volumekey;";
            SqlCommand cmd = new SqlCommand(stmt, mDB);
            cmd.CommandType = CommandType.Text;
            // The parameter is added once and only its value changes per key, so one command
            // serves every key.
            var p = cmd.Parameters.Add("Volumekey", SqlDbType.Int);
            foreach (int key in keys)
            {
                p.Value = key;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// An exception from the native call leaves retv at -1, which is logged but still counts as
        /// not corrupt.
        /// </summary>
        private bool readFileHeader(int volumeIdx, string fileName)
        {
            string f = mVolumeRoots[volumeIdx] + @"\" + fileName;
            int retv = -1;
            try
            {
                retv = verifyVolumeFile(f);
            }
            catch (Exception)
            {
            }
            if (retv < 0)
                WriteLine("Could not determine integrity of file " + fileName);
            return retv != 0;
        }
        /// <summary>
        /// Zeroes TotalImageCount of every series joined to the volume; the Volume record and file
        /// are kept.
        /// </summary>
        void clearCorruptFile(int volumeKey)
        {
            string sql = "update S set TotalImageCount=0 from Series S join VolSeries V on ";
            if (post7_1_14)
            {
                sql += "S.SeriesKey = V.SeriesKey where VolumeKey = @VolumeKey";
            }
            else
            {
                sql += "S.SeriesInstanceUID = V.SeriesInstanceUID where VolumeKey = @VolumeKey";
            }
            SqlCommand cmd = new SqlCommand(sql, mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("VolumeKey", volumeKey);
            cmd.ExecuteNonQuery();
        }

        // for all files in the volume root folder, ensure a database record exists.
        // if a file is not registered in database, delete it if it is older than 10 minutes (give server a chance to register new files first)
        void checkVolumeRootFolder(int volumeRootId, Dictionary<string, int> dict)
        {
            WriteLine(string.Format("Found {0} file(s), checking database...", dict.Count));

            // Keyset paging: each query returns up to 500 records with Volumekey above the last
            // one seen. Example: keys 1 to 1200 are read as pages after 0, 500 and 1000, and the
            // page after 1200 is empty, which ends the loop.
            string sql = string.Format("select top 500 FileName, Volumekey, Insertion from Volume V where VolumeId = {0} AND Volumekey>@Volumekey ORDER BY Volumekey", volumeRootId);
            SqlCommand cmd = new SqlCommand(sql, mDB);
            cmd.CommandType = CommandType.Text;
            SqlParameter key = cmd.Parameters.Add("Volumekey", SqlDbType.Int);

            List<int> missingKeys = new List<int>();
            List<int> corruptKeys = new List<int>();

            mNumMissing = 0;
            mNumDeleted = 0;
            mNumCorrupt = 0;
            int numChecked = 0;
            int nextKey = 0;
            // Only used as the out target of TryGetValue.
            int volumeIdx = 0;
            bool found = true;
            while (found)
            {
                found = false;
                key.Value = nextKey;
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string file = reader[0].ToString();
                    nextKey = reader.GetInt32(1);
                    DateTime mtime = reader.GetDateTime(2);

                    // verify header
                    if (Verify && dict.TryGetValue(file, out volumeIdx))
                        if (!readFileHeader(volumeIdx, file))
                        {
                            WriteLine(string.Format("File {0} is corrupt.", file));
                            corruptKeys.Add(nextKey);
                            mNumCorrupt++;
                        }

                    // Remove returns false when the file is not on disk; such a record counts as
                    // missing only if inserted before mMaxAge. Matched names leave the dictionary,
                    // so what remains afterwards is orphans.
                    if (!dict.Remove(file) && mtime < mMaxAge)
                    {
                        missingKeys.Add(nextKey);
                        mNumMissing++;
                    }
                    found = true;
                    numChecked++;
                }

                if(found)
                    Info(numChecked);

                reader.Close();
            }

            // Only files not claimed by any record remain here.
            if (dict.Count > 0)
            {
                // there are files on disk that are not in database.
                if (mDryRun)
                    WriteLine(string.Format("Found {0} orphaned files that are not registered in database.", dict.Count));
                else
                {
                    if (mDelete)
                        WriteLine(string.Format("Found {0} orphaned files, deleting...", dict.Count));
                    else
                        WriteLine(string.Format("Found {0} orphaned files, moving into subfolder...", dict.Count));
                    foreach (KeyValuePair<string, int> f in dict)
                        Delete(mVolumeRoots[f.Value] + @"\" + f.Key);
                }
            }
            else
            {
                WriteLine("All volume files on disk are registered in database.");
            }

            if (Verify && mNumCorrupt == 0)
                WriteLine("All volume files on disk are valid.");

            WriteLine(string.Format("Found {0} missing files.", mNumMissing));
            if (mDryRun == false && mNumMissing > 0)
            {
                // Purges only when missing records are under a third of those checked. Example: 30
                // checked and 9 missing gives 27 < 30, so they are deleted; 10 missing gives 30,
                // so nothing is deleted.
                if (3 * mNumMissing < numChecked)
                    DeleteMissingVolumes(missingKeys);
                else
                    WriteLine("Too many missing files, database entries were not deleted.");
            }

            // Corrupt records are only marked, never deleted, and in dry-run mode only reported.
            if (mNumCorrupt > 0)
            {
                WriteLine(string.Format("WARNING: Found {0} corrupt files.", mNumCorrupt));
                if (!mDryRun)
                {
                    foreach (int k in corruptKeys)
                    {
                        clearCorruptFile(k);
                    }
                    WriteLine("Corrupt files have been marked invalid.");
                }
            }
        }

    }
}
