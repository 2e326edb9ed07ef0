/*
 * Queues DICOM tag-rewriting jobs for studies listed in Validation.dbo.PatchStudy, using the
 * current values in the DicomWebDB Study and Patient tables. Main turns command-line options into
 * an UpdateFiles instance and calls run. run checks for the PatchStudy table, or resets it, and
 * sets the shared flags. UpdatePatientAttributes then handles pending rows one at a time. For each
 * row it picks the tags chosen by the UpdateTag bit mask, builds job XML, and in one transaction
 * inserts the job and sets the study's Status to 1. After each queued job it waits until the
 * ObjectManipJob queue is no longer above MaxNumJobs.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Transactions;
using System.Threading;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.CommandLine;
using System.CommandLine.DragonFruit;

using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.UpdateFiles
{
	class Program
	{
		/// <summary>
		///   A tool for updating tags in .dcm files.
		/// </summary>
		/// <param name="tagsToUpdate">Which tags to update. 1=PatientName, 2=PatientBirthDate, 4=PatientID,
		///	8=IssuerOfPatientID, 16=PatientSex, 32=AccessionNumber, 64=StudyInstanceUID, 128=StudyDescription,
		///	256=InstitutionName. Add the values to combine tags. Default is none.</param>
        /// <param name="db">Database server. Defaults to "."</param>
        /// <param name="restart">Delete PatchStudy table and start over. Defaults to false</param>
        /// <param name="max">Maximum number of jobs to add at a time. Defaults to 500</param>
        /// <param name="startTime">If this property is provided, the time that the job will begin updating</param>
        /// <param name="stopTime">If this property is provided, the time that the job will stop updating</param>
        static void Main(int tagsToUpdate = 0, string db = ".", bool restart = false, int max = 0,
            TimeSpan startTime = new TimeSpan(), TimeSpan stopTime = new TimeSpan())
		{
            // DragonFruit turns Main's parameters into command-line options, so --tags-to-update 5
            // selects PatientName and PatientID. An exception from setup or run is written to the
            // console and not rethrown.
            try
            {
                UpdateFiles updateFiles = new UpdateFiles(db);
                updateFiles.Restart = restart;
                // The integer is cast straight into the flag set, and bits above 256 match no tag.
                // A value with only such bits passes the None check in run but yields no
                // substitutions, so every study is marked done without a job.
                updateFiles.TagsToBeUpdated = (UpdateTag)tagsToUpdate;
                // Zero or a negative max falls back to 500, so max 0 gives 500 and max 50 gives
                // 50.
                updateFiles.MaxNumJobs = max > 0 ? max : 500;
                // mStartTime and mStopTime are inherited from BaseTool. Both are a zero TimeSpan
                // when the options are omitted.
                updateFiles.mStartTime = startTime;
                updateFiles.mStopTime = stopTime;
                updateFiles.run();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(ex.ToString());
            }
		}
	}

    /// <summary>
    /// One DICOM attribute to rewrite: its group and element numbers and the new value as text.
    /// Value can be null for AccessionNumber, which is added without an emptiness check.
    /// </summary>
    internal class TagSubstitution
    {
        public ushort Group;
        public ushort Element;
        public string Value;
    }

    /// <summary>
    /// Each member is a distinct power of two, so values add: 1 + 4 + 32 = 37 selects PatientName,
    /// PatientID and AccessionNumber.
    /// </summary>
    [Flags]
    enum UpdateTag
    {
        None = 0,
        PatientName = 1,
        PatientBirthDate = 2,
        PatientID = 4,
        IssuerOfPatientID = 8,
        PatientSex = 16,
        AccessionNumber = 32,
        StudyInstanceUID = 64,
        StudyDescription = 128,
        InstitutionName = 256
    }

    /// <summary>
    /// mDB, WriteLine, CheckPause and getDicomWebConfig come from BaseTool. run must set
    /// mHasQATable, mUseOldSUID and NumStudiesToPatch before UpdatePatientAttributes reads them.
    /// </summary>
    class UpdateFiles : BaseTool
    {
        public bool Restart;
        public UpdateTag TagsToBeUpdated;
        public int MaxNumJobs = 500;

        /// <summary>
        /// When false, the IssuerOfPatientID tag is never substituted, even if it is selected.
        /// </summary>
        private bool mUseIssuerOfPatientID;
        /// <summary>
        /// True when PatchStudy has an OldSUID column. It decides whether the study select reads
        /// that column or a null literal.
        /// </summary>
        private bool mUseOldSUID;
        /// <summary>
        /// Pending-row count taken once in run. It is used only as the denominator in progress
        /// messages.
        /// </summary>
        private int NumStudiesToPatch;
        /// <summary>
        /// Chooses between AddQAJob and InsertObjectManipJobDB for every study.
        /// </summary>
        private bool mHasQATable;

        public UpdateFiles(string databaseServer)
            : base(databaseServer)
        {
        }

        /// <summary>
        /// Looks the column up in the Validation database's catalog views. ExecuteScalar returns
        /// null when no row matches, so the result is true only when PatchStudy has an OldSUID
        /// column.
        /// </summary>
        bool HasOldSUIDColumn()
        {
            DbCommand cmd = new SqlCommand(
                @"select 1 from Validation.dbo.syscolumns c join Validation.dbo.sysobjects o on c.id = o.id where (c.name = N'OldSUID') and (o.name = N'PatchStudy')", mDB);
            cmd.CommandType = System.Data.CommandType.Text;
            return cmd.ExecuteScalar() != null;
        }

        void UpdatePatientAttributes()
        {
            // Any configured value above zero turns on issuer substitution.
            mUseIssuerOfPatientID = Convert.ToInt32(getDicomWebConfig("StorageManager", "UseIssuerOfPatientID")) > 0;

            // Counts studies handled so far, both skipped and queued, for the progress messages.
            int studyCount = 0;
            // Each pass takes the lowest pending StudyKey. The loop ends only when the select
            // returns no row, which works because every handled study gets Status 1 inside the
            // transaction below.
            while (true)
            {
                CheckPause();

                // The column order here fixes reader indices 0 to 10 below. The birth date uses
                // CONVERT style 112, which yields yyyymmdd text, the form DICOM uses for dates.
                string query =
                    "select top 1 " +
                    "  S.StudyKey, S.StudyInstanceUID, P.PatientID, P.PatientName, CONVERT(varchar(50), P.PatientBirthDate, 112), " +
                    "  P.PatientSex, S.StudyDescription, S.AccessionNumber, P.IssuerOfPatientID, S.InstitutionName, ";
                // Column 10 is either OldSUID or a null literal, so there are always 11 columns
                // and oldSUID reads as null when the column is absent.
                if (mUseOldSUID)
                {
                    query += "M.OldSUID";
                }
                else
                {
                    query += "null";
                }
                // Rows whose Status is null or 0 are pending. The inner joins drop PatchStudy keys
                // with no matching Study, and those rows are never picked.
                query +=
                    " from Validation.dbo.PatchStudy M " +
                    "join DicomWebDB.dbo.Study S " +
                    "  on M.StudyKey = S.StudyKey " +
                    "join DicomWebDB.dbo.Patient P " +
                    "  on P.PatientKey = S.PatientKey " +
                    "where coalesce(Status,0) = 0 order by StudyKey";

                int studyKey;
                string suid, patientIDInDB, patientNameInDB, birthDateInDB, patientSex, studyDescription, accessionNumber, issuerOfPatientID, institutionName, oldSUID;
                using (SqlCommand cmd = new SqlCommand(query, mDB))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
                    {
                        // When no pending row is left, break leaves the while loop and the using
                        // blocks dispose the reader and command on the way out.
                        if (!sqlDataReader.Read())
                        {
                            // Finished
                            break;
                        }

                        // StudyKey is cast directly to int, matching the int key column. A NULL in
                        // column 1 would become an empty string, because DBNull.ToString returns
                        // one. The other columns keep null for database NULLs.
                        studyKey = (int)sqlDataReader[0];
                        suid = sqlDataReader[1].ToString();
                        patientIDInDB = sqlDataReader.IsDBNull(2) ? null : sqlDataReader[2].ToString();
                        patientNameInDB = sqlDataReader.IsDBNull(3) ? null : sqlDataReader[3].ToString();
                        birthDateInDB = sqlDataReader.IsDBNull(4) ? null : sqlDataReader[4].ToString();
                        patientSex = sqlDataReader.IsDBNull(5) ? null : sqlDataReader[5].ToString();
                        studyDescription = sqlDataReader.IsDBNull(6) ? null : sqlDataReader[6].ToString();
                        accessionNumber = sqlDataReader.IsDBNull(7) ? null : sqlDataReader[7].ToString();
                        issuerOfPatientID = sqlDataReader.IsDBNull(8) ? null : sqlDataReader[8].ToString();
                        institutionName = sqlDataReader.IsDBNull(9) ? null : sqlDataReader[9].ToString();
                        oldSUID = sqlDataReader.IsDBNull(10) ? null : sqlDataReader[10].ToString();
                    }
                }

                // Substitutions are added only for selected tags. Most are also skipped when the
                // database value is null or empty, so that tag is left out of the job. The pairs
                // are standard DICOM tag numbers, such as (0010,0010) Patient's Name and
                // (0008,0050) Accession Number.
                List<TagSubstitution> substitutions = new List<TagSubstitution>();
                if (TagsToBeUpdated.HasFlag(UpdateTag.PatientName) && !string.IsNullOrEmpty(patientNameInDB))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0010,
                        Element = 0x0010,
                        Value = patientNameInDB
                    });
                }
                if (TagsToBeUpdated.HasFlag(UpdateTag.PatientID) && !string.IsNullOrEmpty(patientIDInDB))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0010,
                        Element = 0x0020,
                        Value = patientIDInDB
                    });
                }
                // Issuer needs both the flag and the StorageManager setting. A value of "-" is
                // left out just like an empty one.
                if (TagsToBeUpdated.HasFlag(UpdateTag.IssuerOfPatientID) && mUseIssuerOfPatientID &&
                    !string.IsNullOrEmpty(issuerOfPatientID) && issuerOfPatientID != "-")
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0010,
                        Element = 0x0021,
                        Value = issuerOfPatientID
                    });
                }
                if (TagsToBeUpdated.HasFlag(UpdateTag.PatientBirthDate) && !string.IsNullOrEmpty(birthDateInDB))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0010,
                        Element = 0x0030,
                        Value = birthDateInDB
                    });
                }
                if (TagsToBeUpdated.HasFlag(UpdateTag.PatientSex) && !string.IsNullOrEmpty(patientSex))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0010,
                        Element = 0x0040,
                        Value = patientSex
                    });
                }
                if (TagsToBeUpdated.HasFlag(UpdateTag.StudyDescription) && !string.IsNullOrEmpty(studyDescription))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0008,
                        Element = 0x1030,
                        Value = studyDescription
                    });
                }
                // No emptiness check here: a selected AccessionNumber is always substituted, with
                // a null Value when the column is NULL.
                if (TagsToBeUpdated.HasFlag(UpdateTag.AccessionNumber))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0008,
                        Element = 0x0050,
                        Value = accessionNumber
                    });
                }
                // The Study Instance UID is also substituted whenever selected, with no emptiness
                // check.
                if (TagsToBeUpdated.HasFlag(UpdateTag.StudyInstanceUID))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0020,
                        Element = 0x000d,
                        Value = suid
                    });
                }
                if (TagsToBeUpdated.HasFlag(UpdateTag.InstitutionName) && !string.IsNullOrEmpty(institutionName))
                {
                    substitutions.Add(new TagSubstitution()
                    {
                        Group = 0x0008,
                        Element = 0x0080,
                        Value = institutionName
                    });
                }

                // Captured before the transaction so the log message afterwards can tell a skipped
                // study from a queued one.
                bool emptySubstitutions = substitutions.Count == 0;

                // Transaction
                TransactionOptions transactionOptions = new TransactionOptions()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.RepeatableRead,
                };
                // RepeatableRead keeps shared locks on rows read in the scope until it ends. The
                // job insert and the Status update commit together. If either throws, Complete is
                // never reached, disposal rolls back, and the study stays pending for the next
                // run.
                using (TransactionScope transactionScope =
                    new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    // mDB was opened before this scope existed, so it must be enlisted explicitly.
                    // Without this its commands would run outside the transaction and commit on
                    // their own.
                    mDB.EnlistTransaction(Transaction.Current);
                    if (!emptySubstitutions)
                    {
                        // One timestamp is shared by the job XML and the QA content, so both
                        // record the same time.
                        DateTime now = DateTime.Now;
                        string job = CreateOmaXML(oldSUID, substitutions, now);
                        // With a QA table the job also records QA history and covers volumes.
                        // Without one, only image objects are queued.
                        if (mHasQATable)
                        {
                            string qa = CalculateQAContent(oldSUID, substitutions, now);
                            AddQAJob(studyKey, job, qa);
                        }
                        else
                        {
                            InsertObjectManipJobDB(studyKey, job);
                        }
                    }
                    studyCount++;

                    // Marked done even when the substitution list is empty. Otherwise the top 1
                    // select would return the same study forever.
                    query = "update Validation.dbo.PatchStudy set Status=1 where StudyKey=@StudyKey";
                    using (SqlCommand markStudyCmd = new SqlCommand(query, mDB))
                    {
                        markStudyCmd.CommandType = System.Data.CommandType.Text;
                        markStudyCmd.Parameters.AddWithValue("StudyKey", studyKey);
                        markStudyCmd.ExecuteNonQuery();
                    }
                    transactionScope.Complete();
                }

                if (emptySubstitutions)
                {
                    WriteLine(string.Format("Skipped QA job {0}/{1} for study {2} (no tags to update)", studyCount, NumStudiesToPatch, studyKey));
                }
                else
                {
                    // Counts every row in ObjectManipJob, not only this job's rows. VolumeManipJob
                    // rows are not counted.
                    query = "select count(1) from DicomWebDB.dbo.ObjectManipJob";
                    using (SqlCommand cmd = new SqlCommand(query, mDB))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        int queueLength = (int)cmd.ExecuteScalar();
                        WriteLine(string.Format("Submitted QA job {0}/{1} for study {2} (queue length {3})", studyCount, NumStudiesToPatch, studyKey, queueLength));

                        // Polls once a second until the count is at or below MaxNumJobs. With
                        // MaxNumJobs 500 and 620 rows queued, it waits until 500 or fewer remain.
                        // The wait has no upper bound.
                        while (queueLength > MaxNumJobs)
                        {
                            System.Threading.Thread.Sleep(1000);
                            queueLength = (int)cmd.ExecuteScalar();
                        }
                    }
                }
                // A short sleep on every pass, skipped studies included.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The table name is unqualified, so this checks the connection's current database.
        /// AddQAJob's unqualified table names resolve in the same database.
        /// </summary>
        private bool HasQATable()
        {
            using (SqlCommand cmd = new SqlCommand("SELECT 1 FROM sys.tables WHERE name = 'QA'", mDB))
            {
                return cmd.ExecuteScalar() != null;
            }
        }

        private void AddQAJob(int studyKey, string job, string qaContent)
        {
            // Runs as one batch inside the caller's transaction. It snapshots the study's image
            // and volume keys and inserts one Job with their summed count, taking its ID from
            // SCOPE_IDENTITY. Each distinct current QAKey, null included, gets a new QA row with
            // PreQAKey set to the old key. OUTPUT pairs the new and old keys in @M, and the
            // updates re-point the objects, with an explicit is-null branch because null = null is
            // not true in SQL. Example: QAKeys 7, 7 and null yield two QA rows. Finally one
            // ObjectManipJob per image and one VolumeManipJob per volume is queued with 3 retries.
            using (SqlCommand cmd = new SqlCommand(@"declare @Now datetime = current_timestamp;

declare @SopInstanceKeys table (SOPInstanceKey bigint);
declare @VolumeKeys table (VolumeKey int);

insert into @SOPInstanceKeys (SOPInstanceKey) select SOPInstanceKey from Image I join Series R on I.SeriesKey = R.SeriesKey where R.StudyKey = @StudyKey;
insert into @VolumeKeys (VolumeKey) select VolumeKey from VolSeries VS where VS.StudyKey = @StudyKey;

declare @PendingObjectCount int = (select count(1) from @SopInstanceKeys) + (select count(1) from @VolumeKeys);

insert into Job (Persistent, [Type], ProcessedObjectCount, FailedObjectCount, PendingObjectCount, Insertion, LastModified, [Status], [XML])
select 1 as Persistent, 'OMA' as [Type], 0 as ProcessedObjectCount, 0 as FailedObjectCount,
@PendingObjectCount as PendingObjectCount,
@Now as Insertion, @Now as LastModified, 'N' as Status, @Job as [XML];

declare @JobID int = SCOPE_IDENTITY();

declare @I as TABLE (QAKey int);
declare @M as TABLE (QAKey int, PreQAKey int);

insert into @I (QAKey) select QAKey from (
    select QAKey from Image I join @SOPInstanceKeys K on I.SOPInstanceKey = K.SOPInstanceKey group by QAKey
        union
    select QAKey from Volume V join @VolumeKeys K on V.VolumeKey = K.VolumeKey group by QAKey
    ) as U group by QAKey;

insert into QA (PreQAKey, Content)
    output INSERTED.QAKey, INSERTED.PreQAKey into @M
select I.QAKey, @QA from @I as I left outer join QA as Q on I.QAKey = Q.QAKey;

update I set QAKey = M.QAKey from Image I join @SOPInstanceKeys K on I.SOPInstanceKey = K.SOPInstanceKey
    join @M M on I.QAKey = M.PreQAKey or (I.QAKey is null and M.PreQAKey is null);

update V set QAKey = M.QAKey from Volume V join @VolumeKeys K on V.VolumeKey = K.VolumeKey
    join @M M on V.QAKey = M.PreQAKey or (V.QAKey is null and M.PreQAKey is null);

insert into ObjectManipJob (JobId, SOPInstanceKey, RetriesLeft, NextRetry, QAKey)
    select @JobID, K.SOPInstanceKey, 3, @Now, QAKey
        from Image I join @SOPInstanceKeys K on I.SOPInstanceKey = K.SOPInstanceKey;

insert into VolumeManipJob (JobId, VolumeKey, RetriesLeft, NextRetry, QAKey)
    select @JobID, K.VolumeKey, 3, @Now, QAKey
        from Volume V join @VolumeKeys K on V.VolumeKey = K.VolumeKey;",
                mDB))
            {
                // AddWithValue infers the parameter types from the .NET values: the strings become
                // nvarchar and the key becomes int.
                cmd.Parameters.AddWithValue("@QA", qaContent);
                cmd.Parameters.AddWithValue("@Job", job);
                cmd.Parameters.AddWithValue("@StudyKey", studyKey);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the text stored in Job.XML: fixed AutoRoute, DeleteVolumes, Login and Timestamp
        /// elements, then a Substitutions element with one Tag per substitution. Group and Element
        /// are written as four-digit upper-case hex, so 0x1030 becomes "1030" and 0x000d becomes
        /// "000D".
        /// </summary>
        private string CreateOmaXML(string oldSUID, List<TagSubstitution> substitutions, DateTime now)
        {
            // The ObjectManipJob Xmlclasses do not allow us to serialize a 
            // *string* substitution tag since if the tag is not an OW or OB, it has 
            // to be a Char, so we manually write the xml via a XmlWriter and pass it
            // as a string to the Db.
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("ObjectManipJob");
                    xw.WriteElementString("AutoRoute", "false");
                    xw.WriteElementString("DeleteVolumes", "false");
                    xw.WriteElementString("Login", "fixup");
                    // yyyyMMddHHmmss gives a 14-digit stamp of the local time passed in.
                    xw.WriteElementString("Timestamp", now.ToString("yyyyMMddHHmmss"));
                    xw.WriteStartElement("Substitutions");
                    // Attributes must be written before any child element, so OldSUID goes
                    // straight after the Substitutions start tag, and only when it is non-empty.
                    if (!string.IsNullOrEmpty(oldSUID))
                    {
                        xw.WriteAttributeString("OldSUID", oldSUID);
                    }
                    foreach (TagSubstitution tag in substitutions)
                    {
                        xw.WriteStartElement("Tag");
                        xw.WriteAttributeString("Group", tag.Group.ToString("X4"));
                        xw.WriteAttributeString("Element", tag.Element.ToString("X4"));
                        xw.WriteElementString("Value", tag.Value);
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                    xw.Flush();
                    xw.Close();
                    // We skip the xml version line (first line). Otherwise,
                    // when OMAAgent tries to parse the job xml (which contains the substitutions one)
                    // it will complain that the xml file has other data besides white spaces after the xml version.
                    string xml = sw.ToString();
                    // WriteStartDocument wrote the declaration first, so cutting through its first
                    // '>' leaves a string that starts at the ObjectManipJob element.
                    return xml.Substring(xml.IndexOf(">") + 1);
                }
            }
        }

        /// <summary>
        /// Builds the newline-separated QA.Content text. It holds a header line of timestamp and
        /// "fixup", an optional "S=" line with the old SUID, then one "group,element=value" line
        /// per substitution. Group and element are unpadded hex, so PatientName gives "10,10=" and
        /// StudyInstanceUID "20,D=", unlike the four-digit form in the XML.
        /// </summary>
        private string CalculateQAContent(string oldSUID, List<TagSubstitution> substitutions, DateTime now)
        {
            StringBuilder bldr = new StringBuilder(1024);
            bldr.Append(now.ToString("yyyyMMddHHmmss"));
            bldr.Append(' ');
            bldr.Append("fixup");
            bldr.Append('\n');
            if (!string.IsNullOrEmpty(oldSUID))
            {
                bldr.Append("S=").Append(oldSUID).Append('\n');
            }
            foreach (TagSubstitution tag in substitutions)
            {
                bldr.AppendFormat("{0:X},{1:X}=", tag.Group, tag.Element);
                // Backticks are doubled before newlines become `n, so an original "`n" stays
                // distinguishable and each substitution fits on one line. A null Value appends
                // nothing, which leaves "8,50=" for a null accession number.
                bldr.Append(tag.Value?.Replace("`", "``")?.Replace("\n", "`n"));
                bldr.Append('\n');
            }
            return bldr.ToString();
        }

        private void InsertObjectManipJobDB(int studyKey, string job)
        {
            using (SqlCommand cmd =
new SqlCommand(@"insert into Job (Persistent, Type, ProcessedObjectCount, FailedObjectCount, PendingObjectCount, Insertion, LastModified, Status, XML) select 1 as Persistent, 'OMA' as TYpe, 0 as ProcessedObjectCount, 0 as FailedObjectCount, (select count(1) from Image I join Series R on I.SeriesKey = R.SeriesKey where R.StudyKey = @StudyKey) as PendingObjectCount, current_timestamp as Insertion, current_timestamp as LastModified, 'N' as Status, @Job as XML;
declare @JobID int = @@IDENTITY;
insert into ObjectManipJob(JobID, SOPInstanceKey, RetriesLeft, NextRetry) select @JobID as JobID, SOPInstanceKey, 3 as RetriesLeft, current_timestamp as NextRetry from Image I join Series R on I.SeriesKey = R.SeriesKey where R.StudyKey = @StudyKey",
                mDB))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("StudyKey", studyKey);
                cmd.Parameters.AddWithValue("Job", job);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// With Restart set, it only empties or creates PatchStudy and returns without processing
        /// any study. Otherwise it needs the table and at least one selected tag. It then sets
        /// mUseOldSUID and NumStudiesToPatch and runs the processing loop.
        /// </summary>
        public void run()
        {
            // Checked once up front; UpdatePatientAttributes relies on it for every study.
            mHasQATable = HasQATable();

            // object_id is null for a missing table, so tableExists is 1 or 0.
            string query = "select case when object_id('Validation.dbo.PatchStudy') is not null then 1 else 0 end";
            int tableExists;
            using (SqlCommand cmd = new SqlCommand(query, mDB))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                tableExists = (int)cmd.ExecuteScalar();
            }

            if (Restart)
            {
                try
                {
                    WriteLine("Re-creating table Validation.dbo.PatchStudy.");
                    // Truncating keeps the existing columns, so a table that lacks OldSUID stays
                    // without it. A newly created table gets OldSUID and a clustered primary key
                    // on StudyKey, which rejects duplicate study keys.
                    if (tableExists == 1)
                    {
                        query = "truncate table [Validation].[dbo].[PatchStudy]";
                    }
                    else
                    {
                        query = @"create table [Validation].[dbo].[PatchStudy]
(
	StudyKey int,
	[Status] int,
	OldSUID varchar(64) NULL
	constraint PK_PatchStudy_StudyKey primary key clustered (StudyKey asc)
)";
                    }
                    using (SqlCommand cmd = new SqlCommand(query, mDB))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                    // The failure is logged and then rethrown, so Main prints the exception as
                    // well.
                    WriteLine("Could not create table Validation.dbo.PatchStudy.");
                    throw;
                }
                WriteLine("Done.");
            }
            else
            {
                if (tableExists == 0)
                {
                    WriteLine("Table Validation.dbo.PatchStudy does not exist.");
                    return;
                }
                else
                {
                    // Tested only after the table check, so a missing table is reported before an
                    // empty tag set.
                    if (TagsToBeUpdated == UpdateTag.None)
                    {
                        WriteLine("No tags to be updated.");
                        WriteLine("Done.");
                        return;
                    }

                    // Must run before UpdatePatientAttributes, whose select is built from this
                    // flag.
                    mUseOldSUID = HasOldSUIDColumn();

                    // Uses the same pending condition as the loop's select but without the joins.
                    // Rows whose StudyKey has no Study are therefore counted yet never processed.
                    query = "select count(1) from Validation.dbo.PatchStudy where coalesce(Status,0) = 0";
                    using (SqlCommand cmd = new SqlCommand(query, mDB))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        NumStudiesToPatch = (int)cmd.ExecuteScalar();
                    }
                    if (NumStudiesToPatch == 1)
                    {
                        WriteLine("Found 1 study to update.");
                    }
                    else
                    {
                        WriteLine(string.Format("Found {0} studies to update.", NumStudiesToPatch));
                    }

                    UpdatePatientAttributes();
                    WriteLine("Done.");
                }
            }
        }
        // End of class UpdateFiles
    }
}
