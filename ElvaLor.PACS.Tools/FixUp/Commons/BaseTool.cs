using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using System.Data;

namespace ElvaLor.PACS.Tools.FixUp.Commons {

    /// <summary>
    /// Base class for the database level fix-up tools.
    /// </summary>
    public class BaseTool
    {
        protected SqlConnection mDB;
        /// <summary>
        /// Column order is fixed: GetDicomFiles reads by ordinal 0 to 8, and
        /// GetFirstDicomFileForSeriesKey strips the leading "select " (7 characters), so the text
        /// must keep starting with it.
        /// </summary>
        protected const string mFileQueryText = "select I.FileSizeKB,\r\n'\\\\' + V.HostName + '\\' + V.ShareName, I.FilePath, I.SOPInstanceUID as FileName,\r\nI.Suffix, I.SOPInstanceKey, I.SeriesKey, I.DataSource, I.ArchiveLocator from Study S\r\njoin Series R on S.StudyKey = R.StudyKey\r\njoin Image I on R.SeriesKey = I.SeriesKey\r\njoin StorageVolumes V on I.VolumeID = V.VolumeID ";
        public TimeSpan mStartTime = new TimeSpan(0, 0, 0);
        public TimeSpan mStopTime = new TimeSpan(0, 0, 0);
        private TextWriter mLog = Console.Out;

        protected BaseTool(String databaseServer)
        {
            mDB = ConnectDB(databaseServer);
        }

        /// <summary>
        /// Connect to the database of the PACS server
        /// </summary>
        /// <param name="server">Database server name</param>
        /// <returns>SQL reference to DicomWebDB on the PACS server</returns>
        protected SqlConnection ConnectDB(String server)
        {
            var connection = new SqlConnection(string.Format("Server={0};Database=DicomWebDB;integrated security=SSPI", server));
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to server " + server);
                if (server != ".")
                    WriteLine("Make sure administrator password is the same on all servers.");
                throw;
            }
            return connection;
        }

        protected void WriteLine(String msg)
        {
            mLog.WriteLine(msg);
            mLog.Flush();
        }

        /// <summary>
        /// Wait until we are passed the time-of day to start processing
        /// </summary>
        protected void CheckPause()
        {
            // Equal start and stop times mean no time window, so processing never waits.
            if (mStartTime != mStopTime)
            {
                bool msg = true;
                while (true)
                {
                    TimeSpan now = DateTime.Now.TimeOfDay;
                    bool wait = false;
                    // A stop time earlier than the start time is a window that wraps past
                    // midnight; only the gap between stop and start waits. For example, start
                    // 22:00 and stop 06:00 waits from 06:00 to 22:00.
                    if (mStopTime < mStartTime)
                    {
                        if (now < mStartTime && now > mStopTime)
                            wait = true;
                    }
                    else if (now < mStartTime || now > mStopTime)
                        wait = true;

                    if (wait)
                    {
                        // Prints "Waiting..." once per call, not on every 10-second poll.
                        if (msg)
                        {
                            WriteLine("Waiting...");
                            msg = false;
                        }
                        Thread.Sleep(10000);
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Lookup file names and offline archive locations given a list of images
        /// </summary>
        /// <param name="onlineQuery">database query to lookup the images</param>
        /// <returns>List of DICOM images</returns>
        protected List<DicomFile> GetDicomFiles(SqlCommand onlineQuery)
        {
            List<DicomFile> files = new List<DicomFile>();
            using (SqlDataReader reader = onlineQuery.ExecuteReader())
            {
                while (reader.Read())
                {
                    DicomFile file = new DicomFile();
                    //If we have a filesize it's on the online server, otherwise it is in the archive
                    if(!reader.IsDBNull(0))
                    { 
                        file.FileSizeKB = reader.GetInt32(0);
                        file.ArchiveLocator = 0;
                        // The path is built as
                        // \\host\share\Level1\<FilePath>\<SOPInstanceUID>_<Suffix>.
                        file.FilePath = reader[1].ToString() + @"\Level1\" + reader[2].ToString() + @"\" + reader[3].ToString() + "_" + reader[4].ToString();
                        if (file.FilePath.StartsWith(@"\\["))
                        {
                            // The search starts at index 4, just past "\\[", so the bracketed
                            // drive part is at least one character.
                            int endBracket = file.FilePath.IndexOf(']', 4);
                            if (endBracket >= 4)
                            {
                                //Convert managed network drive "\\[X:\INSTALL]\file to a path "X:/INSTALL/file
                                String filepath = file.FilePath.Substring(3, endBracket - 3) + ":/";
                                filepath += file.FilePath.Substring(endBracket + 1).Replace('\\', '/');
                                file.FilePath = filepath;
                            }
                        }
                    }
                    else
                    {
                        // The locator (column 8) may be int or bigint depending on whether the
                        // schema has been widened to 64-bit.
                        file.ArchiveLocator = SqlDataReaderUtil.GetInt64or32(reader, 8);
                        file.FilePath = null;
                        file.FileSizeKB = 0;
                    }
                    file.SOPInstanceKey = SqlDataReaderUtil.GetInt64or32(reader, 5);
                    file.SeriesKey = reader.GetInt32(6);
                    file.SourceAET = reader.GetString(7);
                    files.Add(file);
                }
            }

            //Now go through the files that aren't on the online server and read their location from the archive
            for (int i = 0; i < files.Count; i++)
            {
                DicomFile file = files[i];
                // Online files have ArchiveLocator 0, so only archived ones are looked up.
                if (file.ArchiveLocator > 0)
                {
                    using (SqlCommand cmd = new SqlCommand("select RaidUNCPath, FileName from DicomWebArchive.dbo.JBFileMappings F join DicomWebArchive.dbo.JBRaidDir R on F.RaidDirID=R.RaidDirID where FileMappingID=@FileMappingID", mDB))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("FileMappingID", file.ArchiveLocator);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (!reader.Read())
                        {
                            WriteLine(String.Format("Filename of image with key {0} not found in database.", file.SOPInstanceKey));
                        }
                        else
                        {
                            String raidpath = reader[0].ToString();
                            String filename = reader[1].ToString();
                            file.FilePath = raidpath + @"\" + filename;
                        }
                        reader.Close();
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Get the files for a given database key within the Study table
        /// </summary>
        /// <param name="StudyKey">specific Study Key</param>
        /// <returns>List of files</returns>
        protected List<DicomFile> GetDicomFilesForStudyKey(int StudyKey)
        {
            SqlCommand oQuery = new SqlCommand(mFileQueryText + "where S.StudyKey=@StudyKey", mDB);
            oQuery.CommandType = CommandType.Text;
            oQuery.Parameters.AddWithValue("@StudyKey", StudyKey);
            return GetDicomFiles(oQuery);
        }

        /// <summary>
        /// Get the files for a given database key within the Series table
        /// </summary>
        /// <param name="SeriesKey">specific Series Key</param>
        /// <returns>List of files</returns>
        protected List<DicomFile> GetDicomFilesForSeriesKey(int SeriesKey)
        {
            SqlCommand oQuery = new SqlCommand(mFileQueryText + "where R.SeriesKey=@SeriesKey", mDB);
            oQuery.CommandType = CommandType.Text;
            oQuery.Parameters.AddWithValue("@SeriesKey", SeriesKey);
            return GetDicomFiles(oQuery);
        }
        protected DicomFile GetFirstDicomFileForSeriesKey(int SeriesKey)
        {
            // Remove(0, 7) drops the "select " prefix so that "top 1" can be inserted after it.
            SqlCommand oQuery = new SqlCommand("select top 1 " + mFileQueryText.Remove(0, 7) + "where R.SeriesKey=@SeriesKey", mDB);
            oQuery.CommandType = CommandType.Text;
            oQuery.Parameters.AddWithValue("@SeriesKey", SeriesKey);
            var files = GetDicomFiles(oQuery);
            return (files.Count > 0) ? files[0] : null;
        }

        /// <summary>
        /// Get the files for a given series instance UID.  This uniquely identifies a specific series.
        /// </summary>
        /// <param name="SeriesInstanceUID"></param>
        /// <returns>list of files</returns>
        protected List<DicomFile> GetDicomFilesForSeriesInstanceUID(String SeriesInstanceUID)
        {
            SqlCommand oQuery = new SqlCommand(mFileQueryText + "where R.SeriesInstanceUID=@SeriesInstanceUID", mDB);
            oQuery.CommandType = CommandType.Text;
            oQuery.Parameters.AddWithValue("@SeriesInstanceUID", SeriesInstanceUID);
            return GetDicomFiles(oQuery);
        }

        /// <summary>
        /// Gets a specific image given the key
        /// </summary>
        /// <param name="SOPInstanceKey">Database key of the image</param>
        /// <returns>DicomFile for an image</returns>
        protected DicomFile GetDicomFileForSOPInstanceKey(long SOPInstanceKey)
        {
            SqlCommand oQuery = new SqlCommand(mFileQueryText + "where I.SOPInstanceKey=@SOPInstanceKey", mDB);
            oQuery.CommandType = CommandType.Text;
            oQuery.Parameters.AddWithValue("@SOPInstanceKey", SOPInstanceKey);
            List<DicomFile> files = GetDicomFiles(oQuery);
            return (files.Count > 0) ? files[0] : null;
        }

        /// <summary>
        /// Class to represent a single image and where it is stored.
        /// </summary>
        protected class DicomFile
        {
            public long SOPInstanceKey;
            public int SeriesKey;
            public long ArchiveLocator;
            public String SourceAET;
            public String FilePath;
            public int FileSizeKB;
            public DicomFile()
            {
            }
        }

        /// <summary>
        /// Returns an empty string when the row is missing, the value is NULL, or the query fails;
        /// failures are logged, not thrown.
        /// </summary>
        protected string getDicomWebConfig(string inDomain, string inName)
        {
            SqlCommand cmd = new SqlCommand("select value from DicomWebConfig where Domain = @Domain and Name = @Name", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Domain", SqlDbType.NVarChar).Value = inDomain;
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = inName;

            string v = string.Empty;

            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        v = reader[0].ToString();
                }
                reader.Close();
            }
            catch(Exception)
            {
                WriteLine("Error: Can't read DicomWebConfig " + inDomain + " / " + inName);
            }
            return v;
        }

        /// <summary>
        /// Updates only an existing row, and no row is added when the key is absent. Errors are
        /// logged and swallowed.
        /// </summary>
        protected void setDicomWebConfig(string inDomain, string inName, string inValue)
        {
            SqlCommand cmd = new SqlCommand("update DicomWebConfig SET value=@Value where Domain = @Domain and Name = @Name", mDB);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@Value", SqlDbType.NVarChar).Value = inValue;
            cmd.Parameters.Add("@Domain", SqlDbType.NVarChar).Value = inDomain;
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = inName;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't update DicomWebConfig " + inDomain + " / " + inName + " with value " + inValue);
            }
        }


        public static bool HasImageCompressionLevelTable(SqlConnection connection)
        {
            // xtype 'U' limits the match to user tables.
            using (var cmd = new SqlCommand("select id from sysobjects where (name = 'ImageCompressionLevel') and (xtype = 'U')", connection))
            {
                cmd.CommandType = CommandType.Text;
                return cmd.ExecuteScalar() != null;
            }
        }
    }
}
