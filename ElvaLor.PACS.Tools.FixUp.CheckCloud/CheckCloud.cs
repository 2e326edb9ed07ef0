using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Google.Cloud.Storage.V1;
using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.CheckCloud
{
    class CheckCloud : BaseTool
    {
        /// <summary>
        /// Within this class FileInfo means this nested type, not System.IO.FileInfo. It holds one
        /// listed object's size in bytes and its MD5 as lowercase hex.
        /// </summary>
        private class FileInfo
        {
            public UInt64 FileSize = 0;
            public string MD5Hash = "";
        }

        /// <summary>
        /// Listing of one storage folder, keyed by the object name after its last slash.
        /// </summary>
        private class FolderInfo
        {
            public Dictionary<String, FileInfo> Files = new Dictionary<string, FileInfo>();
        }

        /// <summary>
        /// Created on first use in GetExistingFiles and reused for every later listing.
        /// </summary>
        private StorageClient mStorageClient = null;
        private string mTable = null;
        /// <summary>
        /// Stays null until CheckTable sets it, and LogError writes nothing while it is null or
        /// empty.
        /// </summary>
        private string mFailedTable = null;
        private Int64 mID = 0;

        public CheckCloud(string databaseServer) : base(databaseServer)
        {
        }

        /// <summary>
        /// Prints one verdict per study with this accession number; if no study matches, nothing is
        /// printed. Failures are logged only if CheckTable has already run on this instance.
        /// </summary>
        public void CheckAccessionNumber(string acc)
        {
            List<int> studyKeys = new List<int>();

            using (SqlCommand cmd = new SqlCommand("select StudyKey from Study where AccessionNumber = @AccessionNumber", mDB))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@AccessionNumber", SqlDbType.VarChar).Value = acc;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        studyKeys.Add(reader.GetInt32(0));
                    }
                }
            }

            foreach (int studyKey in studyKeys)
            {
                int rc = ValidateStudy(studyKey);
                if (rc < 0)
                {
                    Console.WriteLine("Accession Number " + acc + " has no files in GCS.");
                }
                else if (rc == 1)
                {
                    Console.WriteLine("Accession Number " + acc + " is OK.");
                }
                else
                {
                    Console.WriteLine("Accession Number " + acc + " is not OK.");
                }
            }
        }

        private int ValidateStudy(int studyKey)
        {
            var dicomFiles = GetDicomFilesForStudyKey(studyKey);
            Dictionary<String, FolderInfo> folders = new Dictionary<string, FolderInfo>();
            int numCloudFiles = 0;
            int numBadFiles = 0;
            foreach (var df in dicomFiles)
            {
                if (df.FilePath.StartsWith("gs://"))
                {
                    numCloudFiles++;
                    // Every file is checked even after a failure, so each bad one is printed and
                    // logged.
                    if (!ValidateFile(studyKey, df, folders))
                    {
                        numBadFiles++;
                    }
                }
            }

            if (numCloudFiles == 0)
                return -1;

            return numBadFiles == 0 ? 1 : 2;
        }

        private bool ValidateFile(
            int studyKey,
            DicomFile dicomFile,
            Dictionary<string, FolderInfo> folders)
        {
            string path = dicomFile.FilePath;
            FolderInfo folderInfo = null;
            int idx = path.LastIndexOf('/') + 1;
            string folder = path.Substring(0, idx);
            // Each folder is listed once per study, and later files in the same folder reuse the
            // cached listing.
            if (!folders.TryGetValue(folder, out folderInfo))
            {
                folderInfo = GetExistingFiles(folder);
                folders[folder] = folderInfo;
            }
            return ValidateFile(studyKey, dicomFile, path.Substring(idx), folderInfo);
        }

        private bool ValidateFile(
            int studyKey,
            DicomFile dicomFile, 
            string filename, 
            FolderInfo folderInfo)
        {
            FileInfo fileInfo = null;
            // Missing objects are logged with Found false, while present but mismatched ones are
            // logged with Found true.
            if (!folderInfo.Files.TryGetValue(filename, out fileInfo))
            {
                Console.WriteLine("File " + dicomFile.FilePath + " not found.");
                LogError(studyKey, dicomFile.SOPInstanceKey, false);
                return false;
            }

            // The expected hash lies between the first underscore and the next dot. For
            // a_9f3c.dcm, idx is 2 and the dot is at 6, so length is 4 and hash is 9f3c. The name
            // needs a dot after that point; otherwise the length is negative and Substring throws.
            int idx = filename.IndexOf('_') + 1;
            int length = filename.IndexOf('.', idx) - idx;
            string hash = filename.Substring(idx, length);
            
            // A hash part of 0 means no hash is recorded, so the size is compared instead.
            if (hash == "0")
            {
                // Bytes are floored to KB, and the stored size may equal that or one more to allow
                // for rounding up. For example, 2500 bytes gives 2, so a stored 2 or 3 passes.
                int size = (int)(fileInfo.FileSize / 1024);
                if (size != dicomFile.FileSizeKB && size + 1 != dicomFile.FileSizeKB)
                {
                    Console.WriteLine("File " + dicomFile.FilePath + " has incorrect size.");
                    LogError(studyKey, dicomFile.SOPInstanceKey, true);
                    return false;
                }
            }
            else
            {
                // This is a prefix match, so the name may carry a shortened hex MD5. The listing
                // side is lowercase hex, so the name's hash must be lowercase to match.
                if (!fileInfo.MD5Hash.StartsWith(hash))
                {
                    Console.WriteLine("File " + dicomFile.FilePath + " has incorrect hash.");
                    LogError(studyKey, dicomFile.SOPInstanceKey, true);
                    return false;
                }
            }

            return true;
        }

        private FolderInfo GetExistingFiles(string path)
        {
            if (mStorageClient == null)
            {
                mStorageClient = new StorageClientBuilder { EmulatorDetection = Google.Api.Gax.EmulatorDetection.EmulatorOrProduction }.Build();
            }
            int idx = path.IndexOf('/', 5);
            string bucketName = path.Substring(5, idx - 5);
            string objectsPath = path.Substring(idx + 1);

            // The folder is passed as a plain prefix, so objects in deeper subfolders are also
            // returned and keyed by their last segment only.
            var objects = mStorageClient.ListObjects(bucketName, objectsPath);
            FolderInfo folderInfo = new FolderInfo();
            foreach (var o in objects)
            {
                FileInfo fileInfo = new FileInfo();
                fileInfo.FileSize = o.Size.GetValueOrDefault();
                // Storage reports MD5 as base64. It is re-encoded here as lowercase hex, two
                // characters per byte, to match the hash in the file name.
                Byte[] bytes = Convert.FromBase64String(o.Md5Hash);
                System.Text.StringBuilder sb = new StringBuilder(32);
                foreach (Byte b in bytes)
                {
                    sb.Append(b.ToString("x2"));
                }
                fileInfo.MD5Hash = sb.ToString();
                idx = o.Name.LastIndexOf('/');
                folderInfo.Files[o.Name.Substring(idx + 1)] = fileInfo;
            }

            return folderInfo;
        }

        private void LogError(
            int studyKey, 
			Int64 SOPInstanceKey,
            bool found)
        {
            if (String.IsNullOrEmpty(mFailedTable))
                return;

            SqlCommand cmd = new SqlCommand("insert into " + mFailedTable + " (StudyKey, SOPInstanceKey, Found) values (@StudyKey, @SOPInstanceKey, @Found)", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@StudyKey", studyKey);
            cmd.Parameters.AddWithValue("@SOPInstanceKey", SOPInstanceKey);
            cmd.Parameters.AddWithValue("@Found", found);
            cmd.ExecuteNonQuery();
        }

        private void CreateTableIfNecessary(string table)
        {
            // object_id yields null for a missing object, so this returns 1 when the table exists
            // and 0 otherwise.
            SqlCommand cmd = new SqlCommand("select case when object_id('" + table + "') is not null then 1 else 0 end", mDB);
            cmd.CommandType = CommandType.Text;
            int tableExists = (int)cmd.ExecuteScalar();
            if (tableExists > 0)
                return;

            // Builds the key name from the part after dbo.: Validation.dbo.Jobs gives PK_Jobs.
            int idx = table.IndexOf("dbo.");
            string pkName = "PK_" + table.Substring(idx + 4);
            // ID is the identity column that CheckTable walks through. A null Status counts as
            // pending.
            cmd = new SqlCommand(
                "create table " + table + " (ID bigint IDENTITY(1, 1) NOT NULL, StudyKey int NOT NULL, [Status] int NULL,\r\n" + 
                "constraint " + pkName + " primary key clustered (ID asc))", 
                mDB);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
            Console.WriteLine("Created empty table " + table);
        }

        private void CreateFailedTableIfNecessary(string table)
        {
            SqlCommand cmd = new SqlCommand("select case when object_id('" + table + "') is not null then 1 else 0 end", mDB);
            cmd.CommandType = CommandType.Text;
            int tableExists = (int)cmd.ExecuteScalar();
            if (tableExists > 0)
                return;

            cmd = new SqlCommand(
                "create table " + table + " (StudyKey int NOT NULL, SOPInstanceKey bigint NOT NULL, Found bit NOT NULL)", 
                mDB);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
            Console.WriteLine("Created empty table " + table);
        }

        public void CheckTable(string table)
        {
            // The name is spliced into the SQL text below, so only the Validation.dbo. prefix
            // followed by letters, digits and underscores is accepted.
            if (table.Contains('\''))
            {
                Console.WriteLine("Illegal table name");
                return;
            }
            if (!table.StartsWith("Validation.dbo."))
            {
                WriteLine("Illegal table name, must start with Validation.dbo.");
                return;
            }
            foreach (char c in table.Substring("Validation.dbo.".Length))
            {
                if (!Char.IsLetterOrDigit(c) && c != '_')
                {
                    Console.WriteLine("Illegal table name");
                    return;
                }
            }
            mTable = table;
            // The failure table name is derived from the work table, and setting it here also
            // turns on LogError.
            mFailedTable = table + "Failed";
            CreateTableIfNecessary(mTable);
            CreateFailedTableIfNecessary(mFailedTable);


            // Picks one row with an ID above the last one handled and no status yet. id advances
            // on each pass, so a row is not revisited.
            SqlCommand nextCmd = new SqlCommand("select top(1) ID, StudyKey from " + table + " where ID > @ID and coalesce(Status, 0) = 0", mDB);
            var nextIDParam = nextCmd.Parameters.Add("@ID", SqlDbType.BigInt);

            SqlCommand updateCmd = new SqlCommand("update " + table + " set Status = @Status where ID = @ID", mDB);
            var idParam = updateCmd.Parameters.Add("@ID", SqlDbType.BigInt);
            var statusParam = updateCmd.Parameters.Add("@Status", SqlDbType.BigInt);

            Int64 id = 0;
            int numChecked = 0;
            while(true)
            {
                int studyKey = 0;
                nextIDParam.Value = id;
                using (SqlDataReader reader = nextCmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        break;
                    }
                    id = reader.GetInt64(0);
                    studyKey = reader.GetInt32(1);
                }
                idParam.Value = id;
                // ValidateStudy never returns 0, so the written status takes the row out of the
                // pending filter.
                statusParam.Value = ValidateStudy(studyKey);
                updateCmd.ExecuteNonQuery();

                if (++numChecked % 100 == 0)
                {
                    Console.WriteLine(String.Format("Checked {0} studies...", numChecked));
                }
            }
            // Prints a final total unless the last progress line already showed it, which happens
            // only when the count is a nonzero multiple of 100.
            if (numChecked == 0 || numChecked % 100 != 0)
            {
                Console.WriteLine(String.Format("Checked {0} studies, done.", numChecked));
            }
        }

    }
}
