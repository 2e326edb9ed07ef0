/*
 * Works through the queue table Validation.dbo.AutoRoute and schedules DICOM routing for the
 * images of each pending study. Main builds a RetryAutoRouting, sets the job limit and dry-run
 * flag, and calls run. run creates the queue table if it is missing, checks whether RoutingObject
 * has a Modified column, and then loops in doRun. For each queue row, GetImagesOfStudy turns the
 * study into image keys and file paths. Rows with an empty DestAET go through the
 * ar_addRoutingObjectEx_Rule1 procedure, and the others get direct RoutingObject inserts; all
 * commands share the one connection opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;

using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.AutoRouting
{
    class Program
    {
        /// <summary>
        /// db names the SQL Server instance, where "." is the local one. A max of zero or below
        /// falls back to 500, so the field default of 200 is always replaced here. Any exception,
        /// including a failed connection, is printed rather than rethrown.
        /// </summary>
        static void Main(string db=".", int max=0, bool dryrun=false)
        {
            try
            {
                RetryAutoRouting r = new RetryAutoRouting(db);
                r.MaxNumJobs = max > 0 ? max : 500;
                r.DryRun = dryrun;
                r.run();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }

    class RetryAutoRouting
    {
        /// <summary>
        /// One image of a study: the keys needed for a routing row, the source AE title passed to
        /// the rule procedure, and the resolved file path, which stays null when no path could be
        /// found.
        /// </summary>
        private class ImageInfo
        {
            public long SOPInstanceKey;
            public int SeriesKey; 
            public long ArchiveLocator;
            public string SourceAET;
            public string FilePath;
        }

        /// <summary>
        /// The connection string does not enable multiple active result sets, so only one data
        /// reader may be open on this connection at a time.
        /// </summary>
        SqlConnection mDB;
        TextWriter mLog = Console.Out;

        public bool DryRun;
        /// <summary>
        /// doRun pauses after each queue row while more routing objects than this are pending; run
        /// refuses values below 1.
        /// </summary>
        public int MaxNumJobs = 200;

        public RetryAutoRouting(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
        }
    
        /// <summary>
        /// Opens database DicomWebDB on the given server with Windows integrated security; a
        /// failure is logged and rethrown, so the constructor fails too.
        /// </summary>
        SqlConnection ConnectDB(string server)
        {
            SqlConnection con = new SqlConnection(string.Format("Server={0};Database=DicomWebDB;integrated security=SSPI",
                server));
            try
            {
                con.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to database.");
                throw;
            }
            return con;
        }

        /// <summary>
        /// Flushes after every line so progress shows at once; WriteMessage writes through mLog
        /// without flushing.
        /// </summary>
        void WriteLine(string msg)
        {
            mLog.WriteLine(msg);
            mLog.Flush();
        }

        /// <summary>
        /// Works in two passes. The first query yields, for each image, either a local Level1 path
        /// or an archive locator. Once that reader is closed, the second pass looks up each archive
        /// locator's file in DicomWebArchive.
        /// </summary>
        List<ImageInfo> GetImagesOfStudy(int studyKey)
        {
            List<ImageInfo> result = new List<ImageInfo>();
            SqlCommand c =
                new SqlCommand(
                        "select case when C.CompressionLevel is null then I.ArchiveLocator else null end, V.LocalName, I.FilePath, I.SOPInstanceUID as FileName, " +
                        "I.Suffix, I.SOPInstanceKey, I.SeriesKey, I.DataSource " +
                        "from Study S " +
                        "join Image I on S.StudyKey = I.StudyKey " +
                        "left outer join ImageCompressionLevel C on I.SOPInstanceKey = C.SOPInstanceKey and C.CompressionLevel = 1 " +
                        "join StorageVolumes V on I.VolumeID = V.VolumeID " +
                        "where S.StudyKey=@StudyKey", mDB);
            c.CommandType = System.Data.CommandType.Text;
            c.Parameters.AddWithValue("StudyKey", studyKey);
            SqlDataReader r = c.ExecuteReader();
            while (r.Read())
            {
                ImageInfo ii = new ImageInfo();
                // Column 0 is null when a compression level 1 row exists or when ArchiveLocator
                // itself is null; both cases use the local Level1 copy.
                if (r.IsDBNull(0))
                {
                    ii.ArchiveLocator = 0;
                    // For example, LocalName "D:\Vol", FilePath "A\B", UID "1.2.3" and Suffix
                    // "dcm" give "D:\Vol\Level1\A\B\1.2.3_dcm".
                    ii.FilePath = r[1].ToString()+"\\Level1\\" + r[2].ToString()+"\\" + r[3].ToString()+"_" + r[4].ToString();
                }
                else
                {
                    ii.ArchiveLocator = r.GetInt64or32(0);
                    ii.FilePath = null;
                }
                ii.SOPInstanceKey = r.GetInt64or32(5);
                // Unboxing needs the column to come back as int, otherwise this cast throws.
                ii.SeriesKey = (int)r[6];
                ii.SourceAET = r[7].ToString();
                result.Add(ii);
            }
            r.Close();
            // This pass runs only after the first reader is closed, because the shared connection
            // cannot open a second reader while one is active.
            for (int i = 0; i < result.Count; ++i)
            {
                ImageInfo ii = result[i];
                // Only positive locators are looked up; a locator of zero or below keeps a null
                // FilePath, so the callers skip that image.
                if (ii.ArchiveLocator > 0)
                {
                    SqlCommand c2 = new SqlCommand("select RaidUNCPath, FileName from " +
                                                                     "DicomWebArchive.dbo.JBFileMappings F join DicomWebArchive.dbo.JBRaidDir R on F.RaidDirID=R.RaidDirID where " +
                                                                     "FileMappingID=@FileMappingID", mDB);
                    c2.CommandType = System.Data.CommandType.Text;
                    c2.Parameters.AddWithValue("FileMappingID", ii.ArchiveLocator);
                    r=c2.ExecuteReader();
                    // If the mapping is missing, the message is logged and the image keeps a null
                    // path, so it is left out of scheduling.
                    if (!r.Read())
                    {
                        WriteLine(String.Format("Filename of image with key {0} not found in database.",
                            ii.SOPInstanceKey));
                        r.Close();
                        continue;
                    }
                    string dir = r[0].ToString();
                    string fn = r[1].ToString();
                    ii.FilePath = dir + "\\" + fn;
                    r.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes nothing for a study with zero scheduled images; otherwise it picks singular or
        /// plural wording from the count, and the "would have" phrasing when DryRun is set.
        /// </summary>
        void WriteMessage(int studyKey, int numImagesScheduled)
        {
            if (numImagesScheduled > 0)
            {
                if (DryRun)
                {
                    if (numImagesScheduled == 1)
                        mLog.WriteLine(String.Format("{0}: Would have scheduled routing for 1 image.", studyKey));
                    else
                        mLog.WriteLine(String.Format("{0}: Would have scheduled routing for {1} images.", studyKey,
                            numImagesScheduled));
                }
                else
                {
                    if (numImagesScheduled == 1)
                        mLog.WriteLine(String.Format("{0}: Scheduled routing for 1 image.", studyKey));
                    else
                        mLog.WriteLine(String.Format("{0}: Scheduled routing for {1} images.", studyKey,
                            numImagesScheduled));
                }
            }
        }

        bool mHasModifiedColumn;

        /// <summary>
        /// Routes a study to one explicit destination AE title by inserting RoutingObject rows
        /// directly with RuleId 0, Status 1 and two retries, starting now. It skips images without
        /// a path, and in a dry run it only counts.
        /// </summary>
        void DicomSend(int studyKey, string destAET)
        {
            List<ImageInfo> list = GetImagesOfStudy(studyKey);
            int numImagesScheduled = 0;
            
            string sql = "insert into RoutingObject (RuleId, SopInstanceKey, SeriesKey, FilePath, DestAET, DeleteJobKey,\r\nStatus, RetriesLeft, NextRetry, Insertion, DeadLine, DeleteSuspended) values\r\n(0, @SOPInstanceKEy, @SeriesKey, @FilePath, @DestAET, NULL, 1, 2, current_timestamp, current_timestamp,'2100-12-31','2100-12-31')";
            // When the Modified column exists, the insert stamps Modified with the current time
            // instead of filling DeadLine and DeleteSuspended.
            if (mHasModifiedColumn)
            {
                // after schema change
                sql = "insert into RoutingObject (RuleId, SopInstanceKey, SeriesKey, FilePath, DestAET, DeleteJobKey,\r\nStatus, RetriesLeft, NextRetry, Insertion, Modified) values\r\n(0, @SOPInstanceKEy, @SeriesKey, @FilePath, @DestAET, NULL, 1, 2, current_timestamp, current_timestamp, current_timestamp)";
            }
            SqlCommand insertCmd = new SqlCommand(sql, mDB);
            insertCmd.CommandType = System.Data.CommandType.Text;
            // The parameters are created once and their values are overwritten for each image, so
            // one command object serves the whole study.
            SqlParameter SOPInstanceKeyParm = insertCmd.Parameters.Add("SOPInstanceKey", System.Data.SqlDbType.BigInt);
            SqlParameter SeriesKeyParm = insertCmd.Parameters.Add("SeriesKey", System.Data.SqlDbType.Int);
            SqlParameter FilePathParm = insertCmd.Parameters.Add("FilePath", System.Data.SqlDbType.VarChar, 256);
            SqlParameter DestAETParm = insertCmd.Parameters.Add("DestAET", System.Data.SqlDbType.VarChar, 32);

            for (int i = 0; i < list.Count; ++i)
            {
                ImageInfo ii = list[i];
                if (string.IsNullOrEmpty(ii.FilePath))
                    continue;
                if (!DryRun)
                {
                    SOPInstanceKeyParm.Value = ii.SOPInstanceKey;
                    FilePathParm.Value = ii.FilePath;
                    SeriesKeyParm.Value = ii.SeriesKey;
                    DestAETParm.Value = destAET;
                    insertCmd.ExecuteNonQuery();
                }
                numImagesScheduled++;
            }
            WriteMessage(studyKey, numImagesScheduled);
        }

        /// <summary>
        /// Schedules each image that has a path through the stored procedure
        /// ar_addRoutingObjectEx_Rule1, with one call per image. Each call passes the image's
        /// source AE title instead of a destination, a one-minute default delay, three retries and
        /// a null DeleteJobKey.
        /// </summary>
        void AutoRoute(int studyKey)
        {
            List<ImageInfo> list = GetImagesOfStudy(studyKey);
            int numImagesScheduled = 0;
             for (int i = 0; i < list.Count; ++i)
            {
                ImageInfo ii = list[i];
                if (string.IsNullOrEmpty(ii.FilePath))
                    continue;
                if (!DryRun)
                {
                    using(SqlCommand spCmd = new SqlCommand("ar_addRoutingObjectEx_Rule1", mDB))
                    {
                        spCmd.CommandType = System.Data.CommandType.StoredProcedure;
                        spCmd.Parameters.AddWithValue("SOPInstanceKey", ii.SOPInstanceKey);
                        spCmd.Parameters.AddWithValue("FilePath", ii.FilePath);
                        spCmd.Parameters.AddWithValue("DelayMinutesDefault", 1);
                        spCmd.Parameters.AddWithValue("NumberOfRetries", 3);
                        spCmd.Parameters.AddWithValue("SeriesKey", ii.SeriesKey);
                        spCmd.Parameters.AddWithValue("SourceAET",ii.SourceAET);
                        spCmd.Parameters.AddWithValue("DeleteJobKey", DBNull.Value);
                        spCmd.ExecuteNonQuery();
                    }
                }
                // Like DicomSend, this counts the images with a path, in a dry run too.
                numImagesScheduled++;
            }
            WriteMessage(studyKey, numImagesScheduled);
        }
        
        /// <summary>
        /// Creates the queue table only when object_id finds no existing object by that name. Its
        /// key is (StudyKey, DestAET), and DestAET defaults to the empty string, which doRun reads
        /// as a request for rule-based routing.
        /// </summary>
        void CreateTableAutoRoute()
        {
            SqlCommand c =
                new SqlCommand(@"select case when object_id('Validation.dbo.AutoRoute')is not null then 1 else 0 end",mDB);
            c.CommandType = System.Data.CommandType.Text;
            if ((int)c.ExecuteScalar() == 1 )
                return;
            try
            {
                
                SqlCommand createTableCmd =
                    new SqlCommand(@"create table [Validation].[dbo].[AutoRoute] 
(StudyKey int not null,
DestAET varchar(32) not null constraint [DF_AutoRoute_DestAET] default (''),
[Status] varchar(16),
constraint PK_StudyKey primary key clustered (StudyKey asc, DestAET)
)", mDB);
                createTableCmd.CommandType = System.Data.CommandType.Text;
                createTableCmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // table might already be there
                mLog.WriteLine("Could not create table AutoRoute in database Validation.");
                throw;
            }
        }

        public void doRun()
        {
            // The rows are taken in key order after the previous one, so a dry run, which leaves
            // Status as it is, still moves on and ends.
            int studyKey = 0;
            string destAET = String.Empty;
            while (true)
            {
                // A keyset step. Starting from (0, ""), it takes the smallest pending row; after
                // (42, "") it takes (42, "X") before any row of study 43, so a row is never picked
                // twice in one run.
                using (SqlCommand selectCmd = new SqlCommand("select top 1 StudyKey, DestAET from Validation.dbo.AutoRoute where Status is NULL and (StudyKey > @StudyKey or (StudyKey = @StudyKey and DestAET > @DestAET)) order by StudyKey, DestAET", mDB))
                {
                    selectCmd.CommandType=System.Data.CommandType.Text;
                    selectCmd.Parameters.AddWithValue("@StudyKey", studyKey);
                    selectCmd.Parameters.AddWithValue("@DestAET", destAET);
                    SqlDataReader r = selectCmd.ExecuteReader();
                    if (!r.Read())
                        break;
                    studyKey = r.GetInt32(0);
                    // A NULL DestAET is treated like an empty one and so leads to rule-based
                    // routing.
                    destAET = r.IsDBNull(1) ? String.Empty : r.GetString(1);
                    r.Close();
                    if (destAET == String.Empty)
                        AutoRoute(studyKey);
                    else
                        DicomSend(studyKey, destAET);
                }
                // Marks the row DONE even when none of its images was scheduled; a dry run leaves
                // the queue for the real run.
                if (!DryRun)
                {
                    using (SqlCommand c = new SqlCommand("update Validation.dbo.AutoRoute set Status = 'DONE' where StudyKey=@StudyKey and DestAET=@DestAET", mDB))
                    {
                        c.CommandType = System.Data.CommandType.Text;
                        c.Parameters.AddWithValue("@StudyKey", studyKey);
                        // Typed as varchar to match the column, whereas AddWithValue would send
                        // the string as nvarchar.
                        c.Parameters.Add("@DestAET", System.Data.SqlDbType.VarChar).Value = destAET;
                        c.ExecuteNonQuery();
                    }
                }
                // Throttles the run. It counts routing objects with Status 1 or 5 and no
                // DeleteJobKey, and polls once a second until the count is at or below MaxNumJobs.
                using (SqlCommand checkCmd = new SqlCommand("select count(1) from RoutingObject where (Status = 1 or Status = 5) and DeleteJobKey is null",mDB))
                {
                    checkCmd.CommandType = System.Data.CommandType.Text;
                    int objectsInProgress = (int)checkCmd.ExecuteScalar();
                    while (objectsInProgress > MaxNumJobs)
                    {
                        System.Threading.Thread.Sleep(1000);
                        objectsInProgress = (int)checkCmd.ExecuteScalar();
                    }
                }
            }
        }

        void CheckRoutingObjectTable()
        {
            // ExecuteScalar returns null when no row matches, so the flag is set only when
            // RoutingObject has a Modified column.
            using (SqlCommand checkCmd = new SqlCommand("SELECT 1 FROM DicomWebDB.INFORMATION_SCHEMA.columns WHERE TABLE_NAME = 'RoutingObject' AND COLUMN_NAME = 'Modified'", mDB))
            {
                checkCmd.CommandType = System.Data.CommandType.Text;
                object columnFound = checkCmd.ExecuteScalar();
                mHasModifiedColumn = columnFound != null;
            }
        }

        /// <summary>
        /// The order matters: the queue table must exist, and mHasModifiedColumn must be set,
        /// before doRun reads the queue and DicomSend picks its insert statement.
        /// </summary>
        public void run()
        {
            CreateTableAutoRoute();
            CheckRoutingObjectTable();
            // With a limit below 1, the throttle in doRun would wait after each row until nothing
            // was pending, and forever for a negative limit.
            if (MaxNumJobs < 1)
            {
                WriteLine("Max num routing jobs is invalid.");
                return;
            }
            doRun();
            WriteLine("Done.");
        }
    }
}
