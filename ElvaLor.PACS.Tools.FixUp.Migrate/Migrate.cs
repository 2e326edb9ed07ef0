/*
 * Moves one study's image and volume files from local or network storage volumes to the first
 * cloud volume listed for each kind. The study is found by its study instance UID. run builds a
 * Google Cloud Storage client, loads every volume's root path from StorageVolumes and
 * StorageVolumes3D, and resolves the study key. Then, for images and then for volumes, it lists
 * the files not yet on a cloud root, uploads each one, repoints its database row to the cloud
 * volume and queues a delete job for the source file. Every query goes through the mDB connection.
 */
using Google.Apis.Storage.v1;
using Google.Cloud.Storage.V1;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.Migrate
{
    class Migrate : BaseTool
    {
        /// <summary>
        /// Study instance UID to migrate; it must be set before run.
        /// </summary>
        public string SUID;
        private int StudyKey;
        /// <summary>
        /// VolumeID of the first cloud root in StorageVolumes, which is the lowest such ID because
        /// rows are read in VolumeID order; it stays 0 when there is none, and run then skips
        /// images.
        /// </summary>
        private int TargetImageRootID;
        /// <summary>
        /// The same for StorageVolumes3D; a value of 0 makes run skip volumes.
        /// </summary>
        private int TargetVolumeRootID;
        private Dictionary<int, string> mImageRoots; // all local and cloud roots
        /// <summary>
        /// Roots for 3D volume files keyed by VolumeID, built the same way as mImageRoots.
        /// </summary>
        private Dictionary<int, string> mVolumeRoots;
        private StorageClient mStorageClient; // copy files

        public Migrate(string databaseServer)
             : base(databaseServer)
        {
        }

        /// <summary>
        /// Any path containing a scheme separator counts as cloud; UNC and drive paths do not.
        /// </summary>
        bool IsCloud(string path) => path.Contains("://");

        string ComposePath(string root, string fileName)
            => IsCloud(root)
                ? root + '/' + fileName.Replace('\\', '/')
                : root + '\\' + fileName;

        string GetBucketName(string path)
        {
            int first = path.IndexOf('/', 5);
            return path.Substring(5, first - 5);
        }

        /// <summary>
        /// Returns everything after the slash that closes the bucket name, e.g. "img/x" for the
        /// path above.
        /// </summary>
        string GetObjectName(string path)
        {
            int first = path.IndexOf('/', 5);
            return path.Substring(first + 1);
        }

        /// <summary>
        /// Returns 0 when no Study row matches, and run treats 0 as an unknown study.
        /// </summary>
        int GetStudyKey(string suid)
        {
            using SqlCommand cmd = new SqlCommand(@"select StudyKey from Study where StudyInstanceUID = @SUID", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@SUID", SqlDbType.VarChar, 64).Value = suid;
            object val = cmd.ExecuteScalar();
            return (val is null)
                ? 0
                : Convert.ToInt32(val);
        }

        /// <summary>
        /// Maps each VolumeID in the given table to a root path and, while cloudID is still 0,
        /// stores the first cloud root's ID in it; the table name is spliced into the SQL text, and
        /// GetFolders passes fixed names.
        /// </summary>
        Dictionary<int, string> GetStorageVolumes(string table, ref int cloudID)
        {
            Dictionary<int, string> roots = new Dictionary<int, string>();

            using SqlCommand cmd = new SqlCommand("select VolumeID, LocalName, HostName, ShareName from " + table + " order by VolumeID", mDB);
            cmd.CommandType = CommandType.Text;

            using SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                int volumeID = dr.GetInt32(0);
                // Null columns become empty strings so the tests below need no null checks.
                string localName = dr.IsDBNull(1) ? string.Empty : dr.GetString(1);
                string hostName = dr.IsDBNull(2) ? string.Empty : dr.GetString(2);
                string shareName = dr.IsDBNull(3) ? string.Empty : dr.GetString(3);
                if (hostName.StartsWith('['))
                {
                    localName = hostName.Substring(1, hostName.Length - 2) + "://" + shareName.Replace('\\', '/');
                }
                else if (string.IsNullOrEmpty(localName) || String.Compare(hostName, Environment.MachineName, true) != 0)
                {
                    localName = @"\\" + hostName + @"\" + shareName.Replace('/', '\\');
                }
                // Assigning through the indexer means a repeated VolumeID keeps the last row read.
                roots[volumeID] = localName;
                if (cloudID == 0 && IsCloud(localName))
                    cloudID = volumeID;
            }
            return roots;
        }

        /// <summary>
        /// Fills both root maps and both target IDs, which GetImages, GetVolumes and the copy
        /// methods all index into, so it must come first.
        /// </summary>
        void GetFolders()
        {
            mImageRoots = GetStorageVolumes("StorageVolumes", ref TargetImageRootID);
            mVolumeRoots = GetStorageVolumes("StorageVolumes3D", ref TargetVolumeRootID);
        }

        /// <summary>
        /// Lists the study's images that have a recorded file size and sit on neither the target
        /// nor any other cloud root, in series and image-number order; FileName is made relative to
        /// the root by the Level1 prefix, and a VolumeID missing from mImageRoots throws.
        /// </summary>
        List<FileEntry> GetImages()
        {
            List<FileEntry> list = new List<FileEntry>();

            using SqlCommand cmd = new SqlCommand(@"select SOPInstanceKey, FilePath + '\' + SOPInstanceUID + '_' + Suffix, VolumeID "
                                               +@" from Image I where StudyKey = @StudyKey and VolumeID <> @TargetVolumeID and FileSizeKB is not NULL"
                                               + " order by SeriesKey, ImageNumber, SOPInstanceKey", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("StudyKey", SqlDbType.Int).Value = StudyKey;
            cmd.Parameters.Add("TargetVolumeID", SqlDbType.Int).Value = TargetImageRootID;

            using SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                int volumeID = dr.GetInt32(2);
                if (IsCloud(mImageRoots[volumeID]))
                    continue; // skip files on cloud
                FileEntry fe = new FileEntry()
                {
                    Key = dr.GetInt64or32(0),
                    FileName = "Level1\\" + dr.GetString(1),
                    SourceVolumeID = volumeID
                };
                list.Add(fe);
            }
            // Closes the reader before SetArchived issues further commands on the same connection,
            // which an open reader would block unless the connection allows multiple active result
            // sets.
            dr.Close();
            // Archive state is set before any upload, and only when there is something to move.
            if (list.Count > 0)
            {
                SetArchived(StudyKey);
            }
            return list;
        }

        /// <summary>
        /// Works like GetImages, but for 3D volumes with Format 1, with no Level1 prefix, no
        /// ordering and no archive step.
        /// </summary>
        List<FileEntry> GetVolumes()
        {
            List<FileEntry> list = new List<FileEntry>();

            using SqlCommand cmd = new SqlCommand(@"select V.VolumeKey, FileName, VolumeID "
                                               + @" from Volume V join VolSeries VS on V.VolumeKey = VS.VolumeKey where StudyKey = @StudyKey and VolumeID <> @TargetVolumeID and Format = 1", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("StudyKey", SqlDbType.Int).Value = StudyKey;
            cmd.Parameters.Add("TargetVolumeID", SqlDbType.Int).Value = TargetVolumeRootID;

            using SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                int volumeID = dr.GetInt32(2);
                if (IsCloud(mVolumeRoots[volumeID]))
                    continue; // skip files on cloud
                FileEntry fe = new FileEntry()
                {
                    Key = dr.GetInt64or32(0),
                    FileName = dr.GetString(1),
                    SourceVolumeID = volumeID
                };
                list.Add(fe);
            }

            return list;
        }

        /// <summary>
        /// Moves images in MigrationState 0 or 2 to 10 and runs the full migration-state procedure
        /// only when at least one row changed; it then always ORs 7 into the study's Flags, which
        /// sets the three low bits.
        /// </summary>
        void SetArchived(int studyKey)
        {
            const string sql = @"update Image set MigrationState = 10 where StudyKey = @StudyKey and MigrationState in (0, 2)";
            int n;
            using (SqlCommand cmd = new SqlCommand(sql, mDB))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@StudyKey", SqlDbType.Int).Value = studyKey;
                n = cmd.ExecuteNonQuery();
            }
            if (n > 0)
            {
                using SqlCommand cmd2 = new SqlCommand("st_updateMigrationStateFull", mDB);
                cmd2.CommandType = CommandType.StoredProcedure;
                cmd2.Parameters.Add("@StudyKey", SqlDbType.Int).Value = studyKey;
                n = cmd2.ExecuteNonQuery();
            }
            using SqlCommand cmd3 = new SqlCommand("update Study set Flags = (Flags|7) where StudyKey = @StudyKey", mDB);
            cmd3.CommandType = CommandType.Text;
            cmd3.Parameters.Add("@StudyKey", SqlDbType.Int).Value = studyKey;
            n = cmd3.ExecuteNonQuery();
        }

        /// <summary>
        /// Queues deletion of the given source path through a stored procedure, with job type 1, 3
        /// retries and an auto-remove time of 360.
        /// </summary>
        void InsertDeleteJob(string file)
        {
            using SqlCommand cmd = new SqlCommand("del_InsertImageDeleteJob", mDB);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 512).Value = file;
            cmd.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
            cmd.Parameters.Add("@Retries", SqlDbType.Int).Value = 3;
            cmd.Parameters.Add("@AutoJobRemoveTime", SqlDbType.Int).Value = 60*6;
            cmd.ExecuteNonQuery();
        }

        void CopyImages(List<FileEntry> list)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Dictionary<string, bool> foldersTested = new Dictionary<string, bool>();
            string target = mImageRoots[TargetImageRootID];
            string bucket = GetBucketName(target);
            // The UPDATE is built once and reused, with only the key parameter changing per file.
            SqlCommand cmd = new SqlCommand(@"update Image set VolumeID = @VolumeID where SOPInstanceKey = @SOPInstanceKey", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@VolumeID", TargetImageRootID);
            SqlParameter pkey = cmd.Parameters.Add("@SOPInstanceKey", SqlDbType.BigInt);
            // For each file the upload finishes before the row is repointed and the delete job
            // queued, so a failed upload leaves that row on its source volume; an exception ends
            // the loop, leaving the earlier files already moved.
            foreach (FileEntry file in list)
            {
                // The source is never a cloud path here, because GetImages dropped those rows.
                string sourceFolder = mImageRoots[file.SourceVolumeID];
                string source = ComposePath(sourceFolder, file.FileName);
                string targetPath = ComposePath(target, file.FileName);
                using (FileStream fileToCopy = File.OpenRead(source)) {
                    // The object name is the target path without scheme and bucket, so it keeps
                    // the target root's folder prefix.
                    mStorageClient.UploadObject(bucket, GetObjectName(targetPath), null, fileToCopy, null);
                }
                pkey.Value = file.Key;
                cmd.ExecuteNonQuery();
                InsertDeleteJob(source);
            }
            // Elapsed time is shown in seconds with one decimal, right-aligned in five characters.
            WriteLine(String.Format("Copied {0} images to {1} in {2,5:###.0} sec", list.Count, target, sw.ElapsedMilliseconds / 1000.0));
        }

        /// <summary>
        /// Mirrors CopyImages for Volume rows keyed by VolumeKey.
        /// </summary>
        void CopyVolumes(List<FileEntry> list)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Dictionary<string, bool> foldersTested = new Dictionary<string, bool>();
            string target = mVolumeRoots[TargetVolumeRootID];
            string bucket = GetBucketName(target);
            SqlCommand cmd = new SqlCommand(@"update Volume set VolumeID = @VolumeID where VolumeKey = @VolumeKey", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@VolumeID", TargetVolumeRootID);
            SqlParameter pkey = cmd.Parameters.Add("@VolumeKey", SqlDbType.Int);
            foreach (FileEntry file in list)
            {
                string sourceFolder = mVolumeRoots[file.SourceVolumeID];
                string source = ComposePath(sourceFolder, file.FileName);
                string targetPath = ComposePath(target, file.FileName);
                using (FileStream fileToCopy = File.OpenRead(source))
                {
                    mStorageClient.UploadObject(bucket, GetObjectName(targetPath), null, fileToCopy, null);
                }
                pkey.Value = file.Key;
                cmd.ExecuteNonQuery();
                InsertDeleteJob(source);
            }
            WriteLine(String.Format("Copied {0} volumes to {1} in {2,5:###.0} sec", list.Count, target, sw.ElapsedMilliseconds / 1000.0));
        }

        public void run()
        {
            // EmulatorOrProduction uses a storage emulator when its environment is configured and
            // the production service otherwise.
            mStorageClient = new StorageClientBuilder { EmulatorDetection = Google.Api.Gax.EmulatorDetection.EmulatorOrProduction }.Build(); // Google storage client
            GetFolders(); // get folders from StorageVolumes[3D]
            StudyKey = GetStudyKey(SUID);
            if (StudyKey <= 0)
            {
                WriteLine("No such study " + SUID);
                // Exits with code 1 before any copy step runs.
                Environment.Exit(1);
            }
            // Images and volumes are handled independently, so a missing cloud root for one does
            // not stop the other.
            if (TargetImageRootID > 0)
            {
                List<FileEntry> list = GetImages(); // find image files to copy
                if (list.Count == 0)
                {
                    WriteLine("No images to be migrated.");
                }
                else
                {
                    CopyImages(list);
                }
            }
            else
            {
                WriteLine("No cloud-based ImageRoot, cannot migrate images");
            }
            if (TargetVolumeRootID > 0)
            {
                List<FileEntry> list = GetVolumes(); // find volume files to copy
                if (list.Count == 0)
                {
                    WriteLine("No volumes to be migrated.");
                }
                else
                {
                    CopyVolumes(list);
                }
            }
            else
            {
                WriteLine("No cloud-based VolumeRoot, cannot migrate volumes");
            }
            WriteLine("Done.");
        }
    }
}
