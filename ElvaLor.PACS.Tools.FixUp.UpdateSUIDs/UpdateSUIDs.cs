/*
 * Drives a study-UID correction through the Validation.dbo.UpdateSUID table: when the table is
 * missing, run only creates it and returns, and on later runs it counts rows whose Status is null
 * or zero and hands over to DoWork. DoWork takes those rows one at a time in ascending StudyKey
 * order, calls UpdateSUID to build and submit an XML batch job to the QC SOAP service, and writes
 * the resulting code back as Status. UpdateSUID reads the study with FindStudy and, if a study
 * with the new UID already exists, builds a Move job of the source series into it; otherwise it
 * builds an Edit job that rewrites the UID along with patient and study tags. After each
 * submission DoWork polls the ObjectManipJob row count and waits while it exceeds MaxNumJobs.
 * Every written Status is nonzero, so a later run skips rows already handled, whether they
 * succeeded or failed.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using System.Threading;
using ElvaLor.PACS.Tools.FixUp.Commons;
using ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC;

namespace ElvaLor.PACS.Tools.FixUp.UpdateSUIDs
{
    /// <summary>
    /// One study's patient and study columns as strings; FindStudy stores database nulls as empty
    /// strings, so no field it fills is null.
    /// </summary>
    class Data
    {
        public string IssuerOfPatientID;
        public string PatientID;
        public string PatientName;
        public string PatientBirthDate;
        public string PatientSex;
        public string StudyInstanceUID;
        public string StudyDescription;
        public string AccessionNumber;
        public string InstitutionName;
    }

    class UpdateSUIDs : BaseTool
    {
        /// <summary>
        /// Overwritten from the StorageManager configuration at the start of DoWork, so a value set
        /// beforehand has no effect; it decides whether the issuer tag (0010,0021) is substituted.
        /// </summary>
        public bool UseIssuerOfPatientID = false;
        /// <summary>
        /// Ceiling on the ObjectManipJob queue; DoWork stays in its wait loop while the row count
        /// is above this value.
        /// </summary>
        public int MaxNumJobs = 500;
        /// <summary>
        /// Filled by run before DoWork and used only as the denominator in progress messages.
        /// </summary>
        private int NumStudiesToPatch;

        public UpdateSUIDs(string databaseServer)
           : base(databaseServer)
        {
        }

        private void DoWork()
        {
            // Any configured value above zero enables the issuer tag.
            UseIssuerOfPatientID = Convert.ToInt32(getDicomWebConfig("StorageManager", "UseIssuerOfPatientID")) > 0;
            int NumJobs = 0;
            // Keyset cursor: each query asks for the first pending key above the last one taken,
            // so no row is picked twice in one run.
            int LastStudyKey = 0;
            while (true)
            {
                CheckPause();

                // Counts every row taken, including rows that end with a negative status, so the
                // progress count advances for failures too.
                NumJobs++;

                // get the next job
                SqlCommand cmd =
                    new SqlCommand("select top 1 StudyKey, NewSUID from Validation.dbo.UpdateSUID U where StudyKey > @LastStudyKey and coalesce(Status,0) = 0 order by StudyKey", mDB);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("@LastStudyKey", LastStudyKey);
                SqlDataReader JobReader = cmd.ExecuteReader();
                // No pending row above the last key ends the loop; this is the only normal way
                // out.
                if (!JobReader.Read())
                {
                    JobReader.Close();
                    break;
                }

                int rc = 0;
                LastStudyKey = (int)JobReader[0];
                var StudyKey = LastStudyKey;
                // A null NewSUID becomes null here, and the empty check below treats null and
                // empty alike.
                var NewSUID = JobReader.IsDBNull(1) ? null : JobReader[1].ToString();
                JobReader.Close();

                // returns 1 if successfully handed to Storage Manager, < 0 otherwise
                if (string.IsNullOrEmpty(NewSUID))
                {
                    WriteLine($"No NewSUID for StudyKey {StudyKey}");
                    // -1 is also what UpdateSUID returns for a missing study, so Status -1 covers
                    // both cases.
                    rc = -1;
                }
                else
                {
                    rc = UpdateSUID(StudyKey, NewSUID);
                }

                // Status is 1 when the job was accepted and negative otherwise (for example -2
                // when the study already has that UID); any nonzero value removes the row from the
                // pending set.
                cmd = new SqlCommand("update Validation.dbo.UpdateSUID set Status=@Status where StudyKey=@StudyKey", mDB);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("Status", rc);
                cmd.Parameters.AddWithValue("StudyKey", StudyKey);
                cmd.ExecuteNonQuery();

                // wait until the queue length drops to the limit
                cmd = new SqlCommand("select count(1) from DicomWebDB.dbo.ObjectManipJob", mDB);
                cmd.CommandType = System.Data.CommandType.Text;
                // Queue length is read right after submission and then shown in the progress line.
                var QueueSize = (int)cmd.ExecuteScalar();
                WriteLine(String.Format("Submitted QA job {0}/{1} for study {2} (queue length {3})", NumJobs, NumStudiesToPatch, StudyKey, QueueSize));
                // Example: with MaxNumJobs 500 and 503 queued rows, the loop sleeps a second at a
                // time until the count is 500 or less.
                while (QueueSize > MaxNumJobs)
                {
                    Thread.Sleep(1000);
                    QueueSize = (int)cmd.ExecuteScalar();
                }

                Thread.Sleep(1);
            }
        }

        // if SUID is not provided, get patient and study data for the StudyKey and select tags required for batch job submission. Otherwise, find patient and study data for the SUID
        private Data FindStudy(int studyKey, string SUID)
        {
            // Style 112 renders the birth date as yyyymmdd text, for example 19650403, which is
            // then sent as the (0010,0030) value.
            string query = "select P.IssuerOfPatientID, P.PatientID, P.PatientName, CONVERT(varchar(50), P.PatientBirthDate, 112), P.PatientSex, S.StudyInstanceUID, S.StudyDescription, S.AccessionNumber, S.InstitutionName from Study S join Patient P on P.PatientKey = S.PatientKey where ";
            // Lookup is by StudyKey when no SUID is given; the same test is repeated below when
            // the parameter is bound, so the two branches must stay in step.
            if (string.IsNullOrEmpty(SUID))
            {
                query += "S.StudyKey = @StudyKey";
            }
            else
            {
                query += "S.StudyInstanceUID = @SUID";
            }

            SqlCommand mySelectCommand = new SqlCommand(query, mDB);
            mySelectCommand.CommandType = System.Data.CommandType.Text;

            if (string.IsNullOrEmpty(SUID))
            {
                mySelectCommand.Parameters.AddWithValue("StudyKey", studyKey);
            }
            else
            {
                SqlParameter SUIDParameter = mySelectCommand.Parameters.Add("SUID", System.Data.SqlDbType.VarChar, 64);
                SUIDParameter.Value = SUID;
            }
            SqlDataReader reader = mySelectCommand.ExecuteReader();
            // Only the first row is used; the query has no ordering, so when several studies share
            // the SUID the one returned is not fixed.
            if (!reader.Read())
            {
                reader.Close();
                // A null result means no matching study; UpdateSUID maps it to -1 for the source
                // and to the Edit path for the target.
                return null;
            }

            Data data = new Data();
            data.IssuerOfPatientID = (reader.IsDBNull(0)) ? string.Empty : reader[0].ToString();
            data.PatientID = (reader.IsDBNull(1)) ? string.Empty : reader[1].ToString();
            data.PatientName = (reader.IsDBNull(2)) ? string.Empty : reader[2].ToString();
            data.PatientBirthDate = (reader.IsDBNull(3)) ? string.Empty : reader[3].ToString();
            data.PatientSex = (reader.IsDBNull(4)) ? string.Empty : reader[4].ToString();
            data.StudyInstanceUID = (reader.IsDBNull(5)) ? string.Empty : reader[5].ToString();
            data.StudyDescription = (reader.IsDBNull(6)) ? string.Empty : reader[6].ToString();
            data.AccessionNumber = (reader.IsDBNull(7)) ? string.Empty : reader[7].ToString();
            data.InstitutionName = (reader.IsDBNull(8)) ? string.Empty : reader[8].ToString();

            reader.Close();
            return data;
        }

        /// <summary>
        /// Returns 1 or the negative code from AddJob, or -1 (study not found), -2 (UID already
        /// set) or -3 (accession numbers differ) before anything is submitted.
        /// </summary>
        private int UpdateSUID(int studyKey, string newSUID)
        {
            // determine current SUID and Patient data for the studyKey
            Data data = FindStudy(studyKey, null);
            if (data == null)
            {
                Console.WriteLine($"Study with key {studyKey} not found.");
                return -1;
            }
            // Exact string comparison, so a UID differing only by whitespace counts as a change.
            if (data.StudyInstanceUID == newSUID)
            {
                Console.WriteLine($"Study with key {studyKey} has already SUID {newSUID}.");
                return -2;
            }

            // see if target study exists already
            Data targetStudy = FindStudy(0, newSUID);

            // prepare batch job
            string job;
            using (var sw = new StringWriter())
            {
                using (var xml = XmlWriter.Create(sw))
                {
                    xml.WriteStartDocument();
                    xml.WriteStartElement("Batch", "DicomWeb");

                    // An existing study with the new UID means the series are merged into it
                    // instead of the UID being rewritten.
                    if (targetStudy != null)
                    {
                        // move series into the target study
                        if (data.AccessionNumber != targetStudy.AccessionNumber)
                        {
                            // Empty strings compare equal, so two studies that both lack an
                            // accession number pass this check.
                            Console.WriteLine($"Accession numbers in source and target study differ (StudyKey {studyKey})");
                            return -3;
                        }
                        CreateMoveJob(xml, studyKey, targetStudy, newSUID);
                    }
                    else
                    {
                        // update SUID
                        CreateEditJob(xml, data, newSUID);
                    }
                    // Closes the Batch root; each job helper closes its own Job element.
                    xml.WriteEndElement();

                    xml.Flush();
                    xml.Close();
                    job = sw.ToString();
                    // Drops the XML declaration written by WriteStartDocument by cutting at the
                    // first '>', e.g. '<?xml version="1.0" encoding="utf-16"?><Batch ...' becomes
                    // '<Batch ...'.
                    int firstGreaterThan = job.IndexOf(">");
                    job = job.Substring(firstGreaterThan + 1);
                }
            }

            // submit job
            return AddJob(job);
        }

        /// <summary>
        /// Writes one Tag element per DICOM attribute, with group and element as hex text.
        /// </summary>
        private void AddSubstitutions(XmlWriter xml, Data d, string newSUID)
        {
            xml.WriteStartElement("Substitutions");

            // Empty patient values are left out, so the job does not touch those tags.
            if (!String.IsNullOrEmpty(d.PatientName))
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0010");
                xml.WriteAttributeString("Element", "0010");
                xml.WriteElementString("Value", d.PatientName);
                xml.WriteEndElement();
            }

            if (!String.IsNullOrEmpty(d.PatientID))
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0010");
                xml.WriteAttributeString("Element", "0020");
                xml.WriteElementString("Value", d.PatientID);
                xml.WriteEndElement();
            }

            // An issuer of "-" is treated like an empty one and not written.
            if (UseIssuerOfPatientID && !String.IsNullOrEmpty(d.IssuerOfPatientID) && d.IssuerOfPatientID != "-")
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0010");
                xml.WriteAttributeString("Element", "0021");
                xml.WriteElementString("Value", d.IssuerOfPatientID);
                xml.WriteEndElement();
            }

            if (!String.IsNullOrEmpty(d.PatientBirthDate))
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0010");
                xml.WriteAttributeString("Element", "0030");
                xml.WriteElementString("Value", d.PatientBirthDate);
                xml.WriteEndElement();
            }

            if (!String.IsNullOrEmpty(d.PatientSex))
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0010");
                xml.WriteAttributeString("Element", "0040");
                xml.WriteElementString("Value", d.PatientSex);
                xml.WriteEndElement();
            }

            // Study description, accession number and institution name are always written, even
            // with empty values, unlike the patient tags.
            xml.WriteStartElement("Tag");
            xml.WriteAttributeString("Group", "0008");
            xml.WriteAttributeString("Element", "1030");
            xml.WriteElementString("Value", d.StudyDescription);
            xml.WriteEndElement();

            xml.WriteStartElement("Tag");
            xml.WriteAttributeString("Group", "0008");
            xml.WriteAttributeString("Element", "0050");
            xml.WriteElementString("Value", d.AccessionNumber);
            xml.WriteEndElement();

            // (0020,000D) is the Study Instance UID tag; it is written only when a new UID is
            // given.
            if (!String.IsNullOrEmpty(newSUID))
            {
                xml.WriteStartElement("Tag");
                xml.WriteAttributeString("Group", "0020");
                xml.WriteAttributeString("Element", "000D");
                xml.WriteElementString("Value", newSUID);
                xml.WriteEndElement();
            }

            xml.WriteStartElement("Tag");
            xml.WriteAttributeString("Group", "0008");
            xml.WriteAttributeString("Element", "0080");
            xml.WriteElementString("Value", d.InstitutionName);
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        /// <summary>
        /// The Edit job names the study by its current UID in Source and puts the new UID among the
        /// substitutions.
        /// </summary>
        private void CreateEditJob(XmlWriter xml, Data d, string newSUID)
        {
            xml.WriteStartElement("Job");
            xml.WriteAttributeString("PIR", "false");
            xml.WriteAttributeString("UpdateFiles", "true");
            xml.WriteElementString("Action", "Edit");
            xml.WriteElementString("Sender", "FixupTool");
            xml.WriteElementString("Autoroute", "false");
            xml.WriteElementString("DeleteFromExternalArchive", "false");
            xml.WriteStartElement("Source");
            // The current UID comes from the lookup by StudyKey, so Source points at the study
            // being changed.
            xml.WriteElementString("StudyInstanceUID", d.StudyInstanceUID);
            xml.WriteEndElement();
            AddSubstitutions(xml, d, newSUID);
            xml.WriteEndElement();
        }

        /// <summary>
        /// The Move job lists every series of the source study by SeriesInstanceUID in Source and
        /// names the existing study with newSUID as Target.
        /// </summary>
        private void CreateMoveJob(XmlWriter xml, int studyKey, Data d, string newSUID)
        {
            xml.WriteStartElement("Job");
            xml.WriteAttributeString("PIR", "false");
            xml.WriteAttributeString("UpdateFiles", "true");
            xml.WriteElementString("Action", "Move");
            xml.WriteElementString("Sender", "FixupTool");
            xml.WriteElementString("Autoroute", "false");
            xml.WriteElementString("DeleteFromExternalArchive", "false");
            xml.WriteStartElement("Source");
            using (var mySelectCommand = new SqlCommand("select SeriesInstanceUID from Series where StudyKey = @StudyKey", mDB))
            {
                mySelectCommand.CommandType = System.Data.CommandType.Text;
                mySelectCommand.Parameters.AddWithValue("StudyKey", studyKey);
                SqlDataReader reader = mySelectCommand.ExecuteReader();
                // A study with no series leaves an empty Source element.
                while (reader.Read())
                {
                    xml.WriteElementString("SeriesInstanceUID", reader.GetString(0));
                }
                reader.Close();
            }

            xml.WriteEndElement();
            xml.WriteStartElement("Target");
            xml.WriteElementString("StudyInstanceUID", newSUID);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }
        
        /// <summary>
        /// Submits the batch XML over SOAP and maps the outcome to 1 when the first job result has
        /// status code 0, or to -3, -4 or -5 otherwise.
        /// </summary>
        private int AddJob(string job)
        {
            using var client = new wsQCServiceSoapClient(wsQCServiceSoapClient.EndpointConfiguration.wsQCServiceSoap, "http://localhost:8180/ws/wsQC/wsQC.asmx");
            var qcJob = new dtoQCJob
            {
                CheckOnly = false,
                Job = job
            };

            string jobResult = string.Empty;
            dtoQCJobResultList qcResult = null;
            // Up to three attempts with a 5-second wait after each failure; for example, two
            // failures followed by a success delay submission by about 10 seconds.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    qcResult = client.AddJob(qcJob);
                }
                catch (Exception exc)
                {
                    jobResult = exc.Message;
                    Thread.Sleep(5 * 1000);
                    continue;
                }
                // Leaves the retry loop after the first call that does not throw.
                break;
            }

            // Still null only when all three attempts threw, since a successful call leaves the
            // loop.
            if (qcResult == null)
            {
                // the service call failed on every attempt
                return -3;
            }

            // A reply with no results at all is reported as -4.
            if (qcResult.JobResultList == null || qcResult.JobResultList.Length < 1)
            {
                return -4;
            }

            // Only the first entry of the result list decides success.
            if (qcResult.JobResultList[0].StatusCode != 0)
            {
                jobResult = qcResult.JobResultList[0].ErrorText;

                return -5;
            }
            return 1;
        }

        public void run()
        {
            // check for Validation.dbo.UpdateSUID and create if it does not exist
            SqlCommand mySelectCommand = new SqlCommand("select case when object_id('Validation.dbo.UpdateSUID') is not null then 1 else 0 end", mDB);
            mySelectCommand.CommandType = System.Data.CommandType.Text;
            // ExecuteScalar returns 1 when object_id finds the table and 0 when it does not.
            if ((int)mySelectCommand.ExecuteScalar() == 0)
            {
                // Table does not exist. Create it, now.
                try
                {
                    WriteLine("Initializing table Validation.dbo.UpdateSUID.");
                    // StudyKey is the primary key, so each study can be listed once; Status and
                    // NewSUID may be null, and a null Status counts as pending.
                    mySelectCommand = new SqlCommand("create table [Validation].[dbo].[UpdateSUID] (StudyKey int, [Status] int, NewSUID varchar(64) NULL constraint PK_UpdateSUID_StudyKey primary key clustered (StudyKey asc))", mDB);
                    mySelectCommand.CommandType = System.Data.CommandType.Text;
                    mySelectCommand.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    WriteLine("Could not create table Validation.dbo.UpdateSUID.");
                    WriteLine(exc.Message);
                    // Rethrown after logging, so Main prints the full exception as well.
                    throw;
                }

                WriteLine("Done.");
                // A run that creates the table does no work; rows must be added before the next
                // run.
                return;
            }

            // Table exists. 
            // Determine how many jobs to submit
            mySelectCommand = new SqlCommand("select count(1) from Validation.dbo.UpdateSUID where coalesce(Status,0) = 0", mDB);
            mySelectCommand.CommandType = System.Data.CommandType.Text;
            // This count is used only for messages; DoWork finds its rows with its own queries.
            NumStudiesToPatch = (int)mySelectCommand.ExecuteScalar();
            // Singular wording for exactly one study, plural for any other count, including zero.
            if (NumStudiesToPatch == 1)
                WriteLine("Found 1 study to update.");
            else
                WriteLine($"Found {NumStudiesToPatch} studies to update.");

            // Do the work
            DoWork();
            WriteLine("Done.");
        }
    }
}
