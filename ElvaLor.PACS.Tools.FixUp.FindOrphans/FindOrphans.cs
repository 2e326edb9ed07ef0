/*
 * Finds image files on storage volumes that the database does not account for, and either reports
 * them or deletes them. run reads the volume rows into mImageRoots, then walks each root's Level1
 * tree three folders deep and treats each folder below that as a study folder. In each study
 * folder, files created before mCreationTime are listed through the native find API, and each file
 * is looked up by the part of its name before '_' in Image joined with ImageCompressionLevel for
 * that volume. Files matching no stored name are counted as overwritten (UID known) or unknown.
 * When Delete is set they are removed, along with any folder left empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.FindOrphans
{
    class FindOrphans : BaseTool
    {
        /// <summary>
        /// Set before run. When true, orphans are deleted; when false, they are logged by name, up
        /// to 1000 lines for the whole run.
        /// </summary>
        public bool Delete;

        // Structures and API declaration:

        public struct FILETIME
        {
            /// <summary>
            /// Low and high 32 bits of a 64-bit Windows file time.
            /// </summary>
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        };

        /// <summary>
        /// Mirrors the native WIN32_FIND_DATAW layout field by field; Unicode charset makes the
        /// inline string buffers UTF-16.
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
            /// <summary>
            /// The name is read from a fixed inline buffer of MAX_PATH characters rather than from
            /// a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
            public string cAlternate;
        }

        /// <summary>
        /// Sizes of the inline buffers for the long name and the 8.3 short name.
        /// </summary>
        public const int MAX_PATH = 260;
        public const int MAX_ALTERNATE = 14;

        /// <summary>
        /// Returns a search handle, or -1 on failure, and fills the data with the first entry
        /// found.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FindFirstFile")]
        static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

// To load a method from a native dll.
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FindNextFile")]
        static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Releases the search handle opened by FindFirstFile.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, EntryPoint = "FindClose")]
        static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// Cutoff as a file time: files created at or after it are never listed.
        /// </summary>
        private long mCreationTime;
        /// <summary>
        /// mNumOverwritten and mNumUnknown are reset per third-level folder; mNumLogged is never
        /// reset, so the log cap spans the whole run.
        /// </summary>
        private int mNumLogged, mNumOverwritten, mNumUnknown;
        private bool mWithErrors;

        public FindOrphans(string databaseServer) 
            : base (databaseServer)
        {
        }

        /// <summary>
        /// Returns names of non-directory entries created before the cutoff. numEntries counts
        /// every entry seen, including subfolders and the "." and ".." entries. A missing folder
        /// yields an empty list and 0, while a failed search throws.
        /// </summary>
        private List<string> FindFiles(string dir, out int numEntries)
        {
            List<string> files = new List<string>();

            numEntries = 0;

            DirectoryInfo d = new DirectoryInfo(dir);

            if (!d.Exists)
            {
                return files;
            }

            IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            WIN32_FIND_DATA data;

            string search = dir + @"\*";

            IntPtr handle = FindFirstFile(search, out data);

            if(handle == INVALID_HANDLE_VALUE)
            {
                WriteLine(string.Format("Error: Cannot get files in {0}, terminating...", dir));
                throw new System.ApplicationException("FindFirstFile() failed");
            }

            do
            {
                // Counted before filtering so the caller can tell whether anything besides the dot
                // entries is left.
                numEntries++;
                if ((data.dwFileAttributes & System.IO.FileAttributes.Directory) == 0)
                {
                    // Rebuilds the 64-bit creation time; e.g. high 1, low 5 gives 4294967301. The
                    // long constant makes the multiply 64-bit, so it does not wrap.
                    if (data.ftCreationTime.dwLowDateTime + data.ftCreationTime.dwHighDateTime * 0x100000000 < mCreationTime)
                    {
                        files.Add(data.cFileName);
                    }
                }
            } while (FindNextFile(handle, out data));

            FindClose(handle);

            return files;
        }

        /// <summary>
        /// Returns the text before the first '_', e.g. "1.2.3_x" gives "1.2.3"; a name without '_'
        /// is returned whole.
        /// </summary>
        private string GetSOPInstanceUID(string file)
        {
            int n = file.IndexOf('_');
            if (n < 0)
            {
                return file;
            }

            return file.Substring(0, n);
        }

        private void FindOrphansInStudyFolder(int volumeID, string StudyFolder)
        {
            try
            {
                int numEntries;
                List<string> files = FindFiles(StudyFolder, out numEntries);

                // Returns every stored name of the form UID_Suffix for this UID on this volume,
                // one per compression-level row.
                SqlCommand cmd = new SqlCommand("select I.SOPInstanceUID + '_' + Suffix from Image I join ImageCompressionLevel C on I.SOPInstanceKey = C.SOPInstanceKey where I.SOPInstanceUID = @SOPInstanceUID and I.VolumeID = @VolumeID", mDB);

                cmd.CommandType = CommandType.Text;
                // One command and parameter serve every file; only the value changes per
                // iteration.
                SqlParameter uid = cmd.Parameters.Add("SOPInstanceUID", SqlDbType.VarChar, 64);
                cmd.Parameters.Add("VolumeID", SqlDbType.Int).Value = volumeID;

                foreach (string f in files)
                {
                    string fsuid = GetSOPInstanceUID(f);
                    bool exists = false, match = false;
                    // Names with a prefix over 64 characters are never queried and end up counted
                    // as unknown.
                    if (fsuid.Length <= 64)
                    {
                        uid.Value = fsuid;
                        // The reader is disposed before the next ExecuteReader, because the shared
                        // connection can hold only one open reader unless multiple active result
                        // sets are enabled.
                        using (SqlDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                exists = true;
                                // A row for the UID on this volume means the image is known; if
                                // none of its names with a stored suffix is this file, it is an
                                // overwritten copy.
                                match |= r.GetString(0) == f;
                            }
                        }
                    }

                    // A file whose full name equals any stored name is kept.
                    if(!match)
                    {
                        if (exists)
                        {
                            mNumOverwritten++;
                        }
                        else
                        {
                            mNumUnknown++;
                        }
                        if (Delete)
                        {
                            try
                            {
                                File.Delete(StudyFolder + "\\" + f);
                                // Keeps numEntries equal to what is still in the folder for the
                                // emptiness check below.
                                numEntries--;
                            }
                            catch (Exception e)
                            {
                                WriteLine("Could not delete " + f + ": " + e.Message);
                                mWithErrors = true;
                            }
                        }
                        else
                        {
                            // Pre-increment, so at most 1000 lines are written while the counter
                            // keeps growing.
                            if(++mNumLogged <= 1000)
                            {
                                if(exists)
                                {
                                    WriteLine(f + " overwritten");
                                }
                                else
                                {
                                    WriteLine(f + " unknown");
                                }
                            }
                        }
                    }
                }

                // Two remaining entries are only "." and "..", so the folder holds nothing else
                // and can be removed when deleting; a failed deletion leaves the count high and
                // keeps the folder.
                if (Delete && numEntries == 2)
                {
                    // A non-recursive delete; if the folder still has content it throws and the
                    // catch below logs it.
                    Directory.Delete(StudyFolder);
                }
            }
            catch (Exception e)
            {
                // Any failure in this folder, including a failed FindFiles or SQL error, is logged
                // and the scan goes on with the next folder.
                WriteLine(StudyFolder + ": " + e.Message);
            }
        }

        private void FindOrphansInImageRoot(int volumeID, string ImageRoot)
        {
            WriteLine("Checking " + ImageRoot);

// We need to go through all the files of the ImageRoot. We could use the database
// as a guide, but that would cause massive fragmentation (virtually every file will
// have a different disk track than the previous one). Better to scan the disk top the
// bottom, find files we don't need, and delete them.
//
// So: folder 0..9, then folder 0..9 below that, then hex folders.

            foreach (string directory1 in Directory.GetDirectories(ImageRoot + @"\Level1", "*"))
            {
                foreach(string directory2 in Directory.GetDirectories(directory1, "*"))
                {
                    foreach (string directory3 in Directory.GetDirectories(directory2, "*"))
                    {
                        string[] uidRoots = Directory.GetDirectories(directory3, "*");
                        WriteLine("Checking " + directory3);

                        // Reset so the summary below covers only the study folders under this
                        // directory3.
                        mNumOverwritten = 0;
                        mNumUnknown = 0;
                        mWithErrors = false;

                        foreach (string s in uidRoots)
                        {
                            FindOrphansInStudyFolder(volumeID, s);
                        }
                        // Folders without orphans produce no summary line.
                        if (mNumOverwritten + mNumUnknown > 0)
                        {
                            string msg;
                            if (Delete)
                            {
                                // E.g. 3 unknown and 2 overwritten gives "Deleted 5 orphans (3
                                // unknown, 2 overwritten)".
                                msg = string.Format("Deleted {0} orphans ({1} unknown, {2} overwritten)", mNumOverwritten + mNumUnknown, mNumUnknown, mNumOverwritten);
                                if (mWithErrors)
                                {
                                    msg += " with ERROR";
                                }
                            }
                            else
                            {
                                msg = string.Format("Found {0} orphans ({1} unknown, {2} overwritten)", mNumOverwritten + mNumUnknown, mNumUnknown, mNumOverwritten);
                            }
                            base.WriteLine(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Volume ID paired with the path to scan; GetImageRoots appends to it on each call.
        /// </summary>
        private List<KeyValuePair<int,string>> mImageRoots = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// Reads the volume rows and turns each into a scan path, or logs and skips it.
        /// </summary>
        private void GetImageRoots()
        {
            string query = "select VolumeID, HostName, LocalName, ShareName from StorageVolumes where Model = 'ymds'";

            SqlCommand cmd = new SqlCommand(query, mDB);
            cmd.CommandType = CommandType.Text;
            SqlDataReader r = cmd.ExecuteReader();
            while(r.Read())
            {
                int id = r.GetInt32(0);
                string hostname = r.GetString(1);
                string localname = r.GetString(2);
                string share = r.GetString(3);

                string imageRoot;
                if (hostname.StartsWith('['))
                {
                    imageRoot = hostname.Substring(1, hostname.Length - 2) + "://" + share.Replace('\\', '/');
                    base.WriteLine(string.Format("Skipping ImageRoot {0} = {1}", id, imageRoot));
                }
                else
                {
                    // The local machine, matched case-insensitively against its name, uses
                    // LocalName directly.
                    if(hostname == "." || hostname == "localhost" || string.Compare(hostname, System.Environment.MachineName, true) == 0)
                    {
                        imageRoot = localname;
                    }
                    else
                    {
                        // Other hosts are reached through a UNC path, with forward slashes in the
                        // share turned into backslashes.
                        imageRoot = @"\\" + hostname + @"\" + share.Replace('/', '\\');
                    }
                    mImageRoots.Add(new KeyValuePair<int, string>(id, imageRoot));
                    base.WriteLine(string.Format("ImageRoot {0} = {1}", id, imageRoot));
                }
            }
            // Closed so that later commands on mDB can open their own readers.
            r.Close();
        }

        /// <summary>
        /// The cutoff must be set before scanning, and the roots read before the loop.
        /// </summary>
        public void run()
        {
            // With an offset of 0 days, the cutoff is the moment the run starts, so every file
            // created earlier qualifies.
            mCreationTime = DateTime.Now.AddDays(0).ToFileTime(); // only delete files created more than n days ago

            GetImageRoots();

            foreach (KeyValuePair<int, string> imageRoot in mImageRoots)
            {
                FindOrphansInImageRoot(imageRoot.Key, imageRoot.Value);
            }

            WriteLine("Done.");
        }
    }
}
