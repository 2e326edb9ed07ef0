/*
 * Reads studies whose StudyDate falls in an inclusive integer date range, joined with their
 * patient row, and keeps at most MaxNum of them. For each kept study it inserts a 'PF' Job row and
 * then a PrefetchJob row that points to that job's new id. The constructor opens one connection,
 * and every later command uses it. StartDate, StopDate and MaxNum must be set before run, which
 * replaces zero dates with today and a non-positive MaxNum with 10 before the inserts start.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace ElvaLor.PACS.Tools.FixUp.Prefetch
{
    /// <summary>
    /// Initiates prefetching of studies given a date range
    /// </summary>
    class PrefetchStudies
    {
        /// <summary>
        /// Opened in the constructor and shared by the select and all the insert commands for the
        /// object's lifetime.
        /// </summary>
        private SqlConnection mDB;
        private TextWriter mLog = Console.Out;

        /// <summary>
        /// Inclusive bounds compared with StudyDate as yyyyMMdd-shaped integers; run replaces zero
        /// with today's date.
        /// </summary>
        public int StartDate;
        public int StopDate;
        /// <summary>
        /// Caps how many studies are read, and so how many jobs are created; run resets zero or
        /// negative values to 10.
        /// </summary>
        public int MaxNum = 10;

        public PrefetchStudies(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
        }

        /// <summary>
        /// Establish the database connection
        /// </summary>
        /// <param name="server">The sql server to connect to</param>
        SqlConnection ConnectDB(string server)
        {
            SqlConnection db = new SqlConnection(
                string.Format("Server={0};Database=DicomWebDB;integrated security=SSPI", server));
            try
            {
                // A failed open is logged and then rethrown, so the constructor fails and no
                // object is built without a connection.
                db.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to database.");
                throw;
            }
            return db;
        }

        void WriteLine(string msg)
        {
            mLog.WriteLine(msg);
            // Flushing makes each message appear at once, even when an exception follows right
            // after it.
            mLog.Flush();
        }

        /// <summary>
        /// One study row in the shape the PrefetchJob insert needs; a null string stands for a
        /// database NULL.
        /// </summary>
        private class PrefetchInfo
        {
            public string PatientName;
            public string PatientID;
            public string BirthDate;
            public string Sex;
            public int StudyKey;
        }

        void InsertPrefetchJob()
        {
            List<PrefetchInfo> prefetch = new List<PrefetchInfo>();
            SqlCommand cmd = new SqlCommand("select PatientName, PatientID, PatientBirthDate, PatientSex, StudyKey from Study join Patient on Study.PatientKey=Patient.PatientKey where StudyDate>=@StudyDateMin and StudyDate<=@StudyDateMax", mDB);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.AddWithValue("StudyDateMin", StartDate);
            cmd.Parameters.AddWithValue("StudyDateMax", StopDate);

            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                // Count is checked before Read, so no row past MaxNum is consumed; the unread rest
                // is dropped when the reader closes.
                while (prefetch.Count<MaxNum && reader.Read())
                {
                    PrefetchInfo pf = new PrefetchInfo();
                    if (!reader.IsDBNull(0)) pf.PatientName = reader[0].ToString();
                    if (!reader.IsDBNull(1)) pf.PatientID = reader[1].ToString();
                    // Stored as a yyyyMMdd string; the cast expects the column to come back as a
                    // DateTime.
                    if (!reader.IsDBNull(2)) pf.BirthDate = ((DateTime)reader[2]).ToString("yyyyMMdd"); 
                    if (!reader.IsDBNull(3)) pf.Sex = reader[3].ToString();
                    // Not null-checked; the cast expects an int key on every row.
                    pf.StudyKey = (int)reader[4];

                    prefetch.Add(pf);
                }
                reader.Close();
            }

            mLog.WriteLine(string.Format("Inserting prefetch jobs for {0} studies.", prefetch.Count));
            // One command is reused for every study; its trailing select writes the new identity
            // into the output parameter @JobID, which is read after each run.
            SqlCommand insertJob = new SqlCommand("insert into Job(Persistent, Type, Creator, ProcessedObjectCount, FailedObjectCount, PendingObjectCount, Message, Insertion, LastModified, DeadLine, Status, UserId) values(0, 'PF', NULL, NULL, NULL, 50, NULL, GETDATE(), GETDATE(), DATEADD(second, 3600, GETDATE()), 'N', NULL); select @JobID = SCOPE_IDENTITY();", mDB);
            insertJob.CommandType = System.Data.CommandType.Text;
            var jobParam = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
            jobParam.Direction = System.Data.ParameterDirection.Output;
            insertJob.Parameters.Add(jobParam);

            string insertPrefetch = "insert into PrefetchJob(JobID, PatientName, PatientID, PatientBirthDate, PatientSex, StudyKey, RetriesLeft, NextRetry, AppointmentDate) " +
                "values(@JobID, @PatientName, @PatientID, @BirthDate, @Sex, @StudyKey, 3, null, GETDATE())";

            for(int i=0;i<prefetch.Count;i++)
            {
                // The job must exist first because the PrefetchJob row stores its id, and each
                // study gets a job of its own.
                insertJob.ExecuteNonQuery();
                int jid = (int)jobParam.Value;

                var pf = prefetch[i];

                SqlCommand insert = new SqlCommand(insertPrefetch, mDB);
                insert.CommandType = System.Data.CommandType.Text;
                insert.Parameters.AddWithValue("JobID", jid);
                // Null fields are sent as DBNull.Value so the columns receive NULL.
                insert.Parameters.AddWithValue("PatientName", (object)pf.PatientName ?? DBNull.Value);
                insert.Parameters.AddWithValue("PatientID", (object)pf.PatientID ?? DBNull.Value);
                insert.Parameters.AddWithValue("BirthDate", (object)pf.BirthDate ?? DBNull.Value);
                insert.Parameters.AddWithValue("Sex", (object)pf.Sex ?? DBNull.Value);
                insert.Parameters.AddWithValue("StudyKey", pf.StudyKey);

                insert.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Execute instruction
        /// </summary>
        public void run()
        {
            DateTime now = DateTime.Now;

            // year*10000 + month*100 + day builds the same yyyyMMdd integer form that StudyDate is
            // compared in.
            if (StartDate==0)
            {
                StartDate = 10000 * now.Year + 100 * now.Month + now.Day;
            }
            if (StopDate == 0)
            {
                StopDate = 10000 * now.Year + 100 * now.Month + now.Day;
            }
            if (MaxNum<=0)
            {
                MaxNum = 10;
            }

            InsertPrefetchJob();
            mLog.WriteLine("Done.");
        }
    }
}
