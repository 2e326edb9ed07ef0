/*
 * Works through the studies queued in Validation.dbo.CheckStudy and records a result for each one.
 * A study is unchecked while its Status is NULL, and setting any Status removes it from the queue,
 * so a stopped run resumes where it left off. The run method picks one of four jobs: report on a
 * single study, delete studies marked BAD through the store SOAP service, correct study date and
 * time from a reference image, or compare DICOM header tags with the database. The header readers
 * rely on a shared DWTagRW field. Images that fail in verify-all mode go into CheckStudyBadImage,
 * using joins chosen by the schema probe the constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MilaRen.DicomWeb.cmpDWTagRW;
using ElvaLor.PACS.Tools.FixUp.Commons;
using wsStore = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore;
using wsStorePre7112 = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStorePre7112;


namespace ElvaLor.PACS.Tools.FixUp.CheckDicomTag
{

	/// <summary>
	/// DICOM Tag checking module
	/// </summary>
	class CheckDicomTags : BaseTool
	{
		/// <summary>
		/// Shared header reader for readAndCompare and readStudyDateTimeFile, created lazily.
		/// checkDicomTags sets it to null after a read exception, so the next file gets a new one.
		/// </summary>
		private DWTagRW mMergeTagRW = null;
		/// <summary>
		/// Set in run from the count of NULL-status rows and used only for the message printed
		/// there.
		/// </summary>
		private int NumStudiesToCheck = 0;
		/// <summary>
		/// Counts rows inserted into CheckStudyBadImage during this run. Zero tells addBadImage
		/// that the table has not been ensured yet.
		/// </summary>
		private int BadImageCount = 0;
        /// <summary>
        /// Set by the constructor. It is true only when VolSeries has StudyKey and SeriesKey and
        /// VolImage has SOPInstanceKey, and it selects key-based joins in addBadImage.
        /// </summary>
        bool post7_1_14 = false;

		/// <summary>
		/// When true, run deletes the studies marked BAD instead of checking any.
		/// </summary>
		public bool mDeleteInconsistentStudies = false;
		/// <summary>
		/// When true, run runs checkStudyDateTime instead of the tag comparison.
		/// </summary>
		public bool mCheckStudyDateTime = false;
		/// <summary>
		/// When true, every file of every series is read and checking continues past a mismatch so
		/// that each bad image is logged. When false, only the first file per series is read and a
		/// study stops at its first mismatch.
		/// </summary>
		public bool mVerifyAllFiles = false;
		/// <summary>
		/// When not null, run reports on this one study and then exits the process.
		/// </summary>
		public string mStudyInstanceUID = null;


		/// <summary>
		/// Runs the schema probe on mDB right after the base constructor, so mDB must already be
		/// usable at that point.
		/// </summary>
		public CheckDicomTags(string databaseServer)
		   :  base(databaseServer)
		{

            // Looks up the object ids of VolSeries and VolImage and checks syscolumns for the
            // three key columns. If either table is missing, its id is NULL, the exists test fails
            // and the batch returns 0.
            SqlCommand cmd = new SqlCommand(
@"Declare @VolSeriesTableID int Set @VolSeriesTableID = (select id from sysobjects where (name = N'VolSeries'))
Declare @VolImageTableID int Set @VolImageTableID = (select id from sysobjects where (name = N'VolImage'))
if exists (select * from syscolumns where (name = N'StudyKey') and (id = @VolSeriesTableID))
    and exists (select * from syscolumns where (name = N'SeriesKey') and (id = @VolSeriesTableID))
    and exists (select * from syscolumns where (name = N'SOPInstanceKey') and (id = @VolImageTableID))
begin
    select 1 as 'Post 7.1.14'
end else begin
    select 0 as 'Post 7.1.14'
end", mDB);
            cmd.CommandType = CommandType.Text;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                // The batch returns one row; if none came back, post7_1_14 would keep its false
                // default.
                while (reader.Read())
                {
                    post7_1_14 = reader.GetInt32(0) == 1;
                }
            }
        }


        /// <summary>
        /// Check DICOM tags for a single study
        /// </summary>
        private void checkDicomTagsOfStudy(String StudyInstanceUID)
        {
            // Prints one line per series: the series UID, followed by backslash-separated triples
            // of field, database value and file value for each field that differs. For example,
            // "1.2.3\Patient ID\A1\B2". This method uses its own reader, not the shared field.
            DWTagRW dwTagRW = new DWTagRW();
            // Returns one row per series. The patient columns repeat on every row, so the values
            // kept from the last row are the study's. An unknown UID gives no rows and prints
            // nothing.
            SqlCommand cmd = new SqlCommand(
@"select PatientID, PatientName, SeriesInstanceUID, SeriesKey from Patient P
join Study S on P.PatientKey=S.PatientKey
join Series R on S.StudyKey=R.StudyKey
where StudyInstanceUID=@StudyInstanceUID", mDB);
            cmd.Parameters.AddWithValue("@StudyInstanceUID", StudyInstanceUID);
            cmd.CommandType = CommandType.Text;
            string patientID = string.Empty;
            string patientName = string.Empty;
            List<string> seriesInstanceUIDs = new List<string>();
            List<int> seriesKeys = new List<int>();
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    patientID = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                    patientName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    seriesInstanceUIDs.Add(reader.GetString(2));
                    seriesKeys.Add(reader.GetInt32(3));
                }
            }
            // Only the first file of each series is read; a series with no file is skipped without
            // any output.
            for (int i = 0; i < seriesKeys.Count; i++)
            {
                DicomFile dicomFile = GetFirstDicomFileForSeriesKey(seriesKeys[i]);
                if (dicomFile != null)
                {
                    try
                    {
                        // Reading stops before the pixel data, which is enough for the header
                        // tags.
                        dwTagRW.Open(dicomFile.FilePath, readUpToPixelDataOnly: true);
                        String filePatientName, filePatientID, fileStudyInstanceUID;
                        // Closed also when a read throws, so the next series opens a closed reader.
                        try
                        {
                            // These are the patient name, patient ID and study instance UID, the
                            // three fields labelled in the output below.
                            filePatientName = dwTagRW.GetFirstTagValue(0x0010, 0x0010) ?? string.Empty;
                            filePatientID = dwTagRW.GetFirstTagValue(0x0010, 0x0020);
                            fileStudyInstanceUID = dwTagRW.GetFirstTagValue(0x0020, 0x000D);
                        }
                        finally
                        {
                            dwTagRW.Close(false);
                        }
                        String compareString = string.Empty;
                        // Carets are removed from both names before comparing, so "DOE^JOHN"
                        // equals "DOEJOHN". Differences in case or spacing still count as
                        // mismatches.
                        if (filePatientName.Replace("^", "") != patientName.Replace("^", ""))
                        {
                            compareString += String.Format("\\Patient Name\\{0}\\{1}", patientName, filePatientName);
                        }
                        if (filePatientID != patientID)
                        {
                            compareString += String.Format("\\Patient ID\\{0}\\{1}", patientID, filePatientID);
                        }
                        if (fileStudyInstanceUID != StudyInstanceUID)
                        {
                            compareString += String.Format("\\Study Instance UID\\{0}\\{1}", StudyInstanceUID, fileStudyInstanceUID);
                        }
                        // A line holding only the series UID means all three fields matched.
                        WriteLine(seriesInstanceUIDs[i] + compareString);
                    }
                    catch (Exception)
                    {
                        // An exception from opening, reading or comparing is reported for that
                        // series only, and the loop moves on to the next series.
                        WriteLine(seriesInstanceUIDs[i] + "\\READ ERROR");
                    }
                }
            }
        }


        /// <summary>
        /// Check Dicom Tags
        /// </summary>
        private void checkDicomTags()
        {
            SqlCommand cmdSelect;
            // The update command is built once, and only its parameter values change for each
            // study.
            SqlCommand cmdUpdate = new SqlCommand(
@"update Validation.dbo.CheckStudy
set Status=@Status, StudyInstanceUID=@StudyInstanceUID, AccessionNumber=@AccessionNumber, PatientID=@PatientID, PatientName=@PatientName
where StudyKey=@StudyKey", mDB);
            cmdUpdate.CommandType = CommandType.Text;
            // The sizes match the CheckStudy column widths that run creates: 32, 64, 32, 64 and
            // 324.
            SqlParameter param_StudyKey =       cmdUpdate.Parameters.Add("@StudyKey",       System.Data.SqlDbType.Int);
            SqlParameter param_Status =         cmdUpdate.Parameters.Add("@Status",         System.Data.SqlDbType.VarChar, 32);
		    SqlParameter param_StudyInstance =  cmdUpdate.Parameters.Add("@StudyInstanceUID",  System.Data.SqlDbType.VarChar, 64);
		    SqlParameter param_Accession =      cmdUpdate.Parameters.Add("@AccessionNumber",    System.Data.SqlDbType.VarChar, 32);
		    SqlParameter param_PatientID =      cmdUpdate.Parameters.Add("@PatientID",          System.Data.SqlDbType.VarChar, 64);
		    SqlParameter param_PatientName =    cmdUpdate.Parameters.Add("@PatientName",        System.Data.SqlDbType.VarChar, 324);

            // Holds a batch of up to 50 unchecked studies, walked by entryIndex. When the batch
            // runs out, the next one is fetched, and the loop ends when a fetch returns no rows.
            List<DBEntry> entries = new List<DBEntry>();
            DBEntry dbEntry;
            // Both are reused for every study and cleared before use. A non-null field means that
            // field mismatched.
            DBEntry failSet = new DBEntry();
            DBEntry failItem = new DBEntry();
            int Checked = 0;
            int entryIndex = 0;
            int BadStudies = 0;
            for (; ; )
            {
                // Check for pause before each study
                CheckPause();
                if (entryIndex >= entries.Count)
                {
                    entries.Clear();
                    entryIndex = 0;
                    // Highest StudyKey first. Because every processed study gets a Status, the
                    // next fetch returns studies not yet seen.
                    cmdSelect = new SqlCommand(
@"select top 50 C.StudyKey, S.StudyInstanceUID, S.AccessionNumber, P.PatientID, P.PatientName
from Validation.dbo.CheckStudy C
join Study S on C.StudyKey = S.StudyKey
join Patient P on P.PatientKey = S.PatientKey
where C.Status is NULL
order by C.StudyKey desc", mDB);
		            cmdSelect.CommandType = CommandType.Text;
                    using (SqlDataReader reader = cmdSelect.ExecuteReader())
                    {
                        while (reader.Read())
                        {
		                    dbEntry = new DBEntry();
                            dbEntry.studyKey = reader.GetInt32(0);
                            dbEntry.studyInstanceUID = reader.GetString(1);
                            dbEntry.accessionNumber = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            dbEntry.patientID = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                            dbEntry.patientName = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                            // The database name is cut at the first caret, so "DOE^JOHN" becomes
                            // "DOE", just as readAndCompare cuts the file value. Because the test
                            // is index > 0, a name starting with a caret stays whole.
                            int indexOfCaret = dbEntry.patientName.IndexOf('^');
                            if (indexOfCaret > 0)
                            {
                                dbEntry.patientName = dbEntry.patientName.Substring(0, indexOfCaret);
                            }
                            entries.Add(dbEntry);
                        }
                    }
                    if (entries.Count == 0)
                    {
                        break;
                    }
                }

                // The post-increment moves to the next buffered study before the series lookup.
                dbEntry = entries[entryIndex++];

                // Get a list of all the series belonging to this study
                cmdSelect = new SqlCommand(@"select SeriesKey from Series where StudyKey=@StudyKey", mDB);
                cmdSelect.CommandType = CommandType.Text;
                cmdSelect.Parameters.AddWithValue("@StudyKey", dbEntry.studyKey);
                List<int> seriesKeys = new List<int>();
                using (SqlDataReader reader = cmdSelect.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        seriesKeys.Add(reader.GetInt32(0));
                    }
                }

                // In first-file mode, a series without a file adds nothing to the list. A study
                // whose list ends up empty keeps status OK.
                List<DicomFile> dicomFileList = new List<DicomFile>();
                if (mVerifyAllFiles)
                {
                    foreach (int seriesKey in seriesKeys)
                    {
                        foreach (DicomFile dicomFile in GetDicomFilesForSeriesKey(seriesKey))
                            dicomFileList.Add(dicomFile);
                    }
                }
                else
                {
                    foreach (int seriesKey in seriesKeys)
                    {
                        DicomFile dicomFile = GetFirstDicomFileForSeriesKey(seriesKey);
                        if (dicomFile != null)
                            dicomFileList.Add(dicomFile);
                    }
                }

                // The status can only rise, from OK to BAD to CORRUPT; the check below keeps
                // CORRUPT from dropping back to BAD.
                string status = "OK";
                failSet.studyInstanceUID = null;
                failSet.accessionNumber = null;
                failSet.patientID = null;
                failSet.patientName = null;

                // failSet ends up holding the mismatches of the last failing file only, and it is
                // cleared for each study.
                foreach (var dicomFile in dicomFileList)
                {
                    try
                    {
                        // Cleared before each file because readAndCompare decides pass or fail
                        // from which failItem fields are non-null.
                        failItem.studyInstanceUID = null;
                        failItem.accessionNumber = null;
                        failItem.patientID = null;
                        failItem.patientName = null;
                        int numFailed;
                        if (!readAndCompare(dicomFile.FilePath, ref dbEntry, ref failItem, out numFailed))
                        {
                            failSet.studyInstanceUID = failItem.studyInstanceUID;
                            failSet.accessionNumber = failItem.accessionNumber;
                            failSet.patientID = failItem.patientID;
                            failSet.patientName = failItem.patientName;
                            if (status != "CORRUPT")
                            {
                                status = "BAD";
                            }
                            // In first-file mode the study is BAD at its first mismatch and no
                            // bad-image row is written; the remaining files are not read.
                            if (!mVerifyAllFiles)
                            {
                                break;
                            }
                            // When all four fields differ, the status is CORRUPT and the image is
                            // marked "X". Otherwise the image is marked "B". For example, if only
                            // the accession differs, numFailed is 1, the status is BAD and the
                            // mark is "B".
                            if (numFailed == 4)
                            {
                                status = "CORRUPT";
                            }
							addBadImage(dicomFile, numFailed == 4 ? "X" : "B");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The shared reader is dropped so the next file opens with a freshly
                        // created one.
                        mMergeTagRW = null;
                        WriteLine(string.Format("Read error: {0}, {1}", dicomFile.FilePath, ex.Message));
                        // A read exception makes the study CORRUPT. In verify-all mode the image
                        // is also recorded with mark "C".
                        status = "CORRUPT";
                        if (!mVerifyAllFiles)
                        {
                            break;
                        }
						addBadImage(dicomFile, "C");
                    }
                }
                if (status != "OK")
                {
                    ++BadStudies;
                }

                // Only mismatched file values are stored; fields that matched or were never
                // compared are written as NULL.
                param_StudyKey.Value = dbEntry.studyKey;
                param_Status.Value = status;
                param_StudyInstance.Value = failSet.studyInstanceUID != null ? failSet.studyInstanceUID : (object)DBNull.Value;
                param_Accession.Value = failSet.accessionNumber != null ? failSet.accessionNumber : (object)DBNull.Value;
                param_PatientID.Value = failSet.patientID != null ? failSet.patientID : (object)DBNull.Value;
                param_PatientName.Value = failSet.patientName != null ? failSet.patientName : (object)DBNull.Value;
                // Writing the Status is what removes this study from the next batch query.
                cmdUpdate.ExecuteNonQuery();

                // Prints progress every 200 studies, so the 400th study prints "400 studies
                // checked". BadImageCount grows only in verify-all mode.
                if ((++Checked % 200) == 0)
                {
                    WriteLine(string.Format("{0} studies checked, {1} bad or corrupt, {2} failed images", Checked, BadStudies, BadImageCount));
                }
            }
            // Printing the close counts may be redundant, but it is cheap and a relief to see if and when the process finishes
            // - especially for long processes
            if ((Checked % 200) != 0)
            {
                WriteLine(string.Format("{0} studies checked, {1} bad or corrupt, {2} failed images", Checked, BadStudies, BadImageCount));
            }
        }


        /// <summary>
        /// Open the dicom file and read the specified tags
        /// </summary>
        private bool readStudyDateTimeFile(string fileName, out int fileStudyDate, out DateTime fileStudyTime)
        {
            // The outputs are set first so they hold defined values on every false return.
            fileStudyDate = 0;
            fileStudyTime = new DateTime();
			string studyDate = null;
			string studyTime = null;
            try
            {
                if (mMergeTagRW == null)
                {
                    mMergeTagRW = new DWTagRW();
                }
                mMergeTagRW.Open(fileName, readUpToPixelDataOnly: true);
                // Tag read failures are swallowed and leave the strings null, which leads to a
                // false return below. A failed Open is logged by the outer catch.
                try
                {
                    studyDate = mMergeTagRW.GetFirstTagValue(0x0008, 0x0020);
                    studyTime = mMergeTagRW.GetFirstTagValue(0x0008, 0x0030);
                }
                catch (Exception)
                {
                }
                mMergeTagRW.Close(false);
            }
            catch (Exception ex)
            {
                WriteLine(string.Format("Read error: {0}, {1}", fileName, ex.Message));
                return false;
            }

			// A missing date or time returns false without writing a log line.
			if (string.IsNullOrEmpty(studyDate) || string.IsNullOrEmpty(studyTime))
				return false;

			try
			{
				// The YYYYMMDD date text becomes an eight-digit integer, the same form as the
				// database StudyDate read as int. Non-digit text throws and is logged.
				fileStudyDate = Convert.ToInt32(studyDate);
			}
			catch (Exception)
			{
				WriteLine(string.Format("Illegal study date in {0}: {1}", fileName, studyDate));
				return false;
			}

			try
			{
				// Fractional seconds are dropped, so "134501.25" becomes "134501". ParseExact then
				// requires exactly six digits, so a short value such as "1345" fails and returns
				// false.
				int decPointIndex = studyTime.IndexOf('.');
				if (decPointIndex > 0)
				{
					studyTime = studyTime.Substring(0, decPointIndex);
				}
				fileStudyTime = DateTime.ParseExact(studyTime, "HHmmss", System.Globalization.CultureInfo.InvariantCulture);
				// Force date to 11/30/1999
				fileStudyTime = new DateTime(1999, 11, 30, fileStudyTime.Hour, fileStudyTime.Minute, fileStudyTime.Second);
			}
			catch (Exception)
			{
				// The logged value is the time text after any fraction was removed.
				WriteLine(string.Format("Illegal study time in {0}: {1}", fileName, studyTime));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates Validation.dbo.fixup_getStudyRefImage if it is missing. The procedure returns
		/// the first image key of a study, ordered by series number, image number and series time,
		/// and skips SR series and series numbered 999, 9999 or 99999.
		/// </summary>
		private void createStoredProcedure()
		{
			// The create goes through exec because CREATE PROCEDURE must start its own batch, and
			// the doubled quotes escape ''SR'' inside that string. The final use statement
			// switches the connection back to DicomWebDB, where later unqualified table names are
			// resolved.
			SqlCommand cmd = new SqlCommand(
				"use Validation;\n" +
				"IF not exists (SELECT * FROM Validation.dbo.sysobjects WHERE id = object_id(N'[dbo].[fixup_getStudyRefImage]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1)\n" +
				"exec('create PROCEDURE [dbo].[fixup_getStudyRefImage] (@StudyKey int)\n" +
				"as\n" +
				"    select top 1 SOPInstanceKey from DicomWebDB.dbo.Study S\n" +
				"      join DicomWebDB.dbo.Series R on S.StudyKey=R.StudyKey\n" +
				"      join DicomWebDB.dbo.Image I on I.SeriesKey=R.SeriesKey\n" +
				"        where S.StudyKey=@StudyKey\n" +
				"          and R.Modality <> ''SR'' and R.SeriesNumber <> 999 and R.SeriesNumber <> 9999 and R.SeriesNumber <> 99999\n" +
				"        order by R.SeriesNumber, I.ImageNumber, R.SeriesTime');\n" +
				"use DicomWebDB;", mDB);
			cmd.CommandType = CommandType.Text;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Compares each queued study's database date and time with those of its reference image,
		/// and overwrites the database only when the file value is earlier. It fetches one study
		/// per loop and ends when no NULL-status row remains.
		/// </summary>
		private void checkStudyDateTime()
		{
            SqlCommand cmdSelect;
            SqlCommand cmdUpdate;
            string status = "UNKNOWN";
			int studyDate = 0;
			DateTime studyTime = new DateTime();
			int fileStudyDate = 0;
			DateTime fileStudyTime = new DateTime();
			long sopInstanceKey = 0;
			DicomFile dicomFile;
			int Checked = 0;
			int TimeFixed = 0;

			createStoredProcedure();

            for (; ; )
			{
				// Check for pause before each study
				CheckPause();

				// The status stays UNKNOWN when there is no reference image or file, or when the
				// file's date or time cannot be read.
				status = "UNKNOWN";
				cmdSelect = new SqlCommand(@"select top 1 S.StudyKey, S.StudyDate, S.StudyTime 
	from Validation.dbo.CheckStudy C
	join DicomWebDB.dbo.Study S on C.StudyKey = S.StudyKey
	where Status is NULL
	order by StudyKey desc", mDB);
				cmdSelect.CommandType = CommandType.Text;
                int studyKey;
                using (SqlDataReader reader = cmdSelect.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        break;
                    }
                    studyKey = reader.GetInt32(0);
                    // A NULL date becomes 0 and a NULL time becomes DateTime.MinValue.
                    studyDate = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    studyTime = reader.IsDBNull(2) ? DateTime.MinValue : reader.GetDateTime(2);
                }

				cmdSelect = new SqlCommand("Validation.dbo.fixup_getStudyRefImage", mDB);
				cmdSelect.CommandType = CommandType.StoredProcedure;
				cmdSelect.Parameters.AddWithValue("@StudyKey", studyKey);

				// Zero means the procedure returned no row, so no file is looked up.
				sopInstanceKey = 0;
				using (SqlDataReader reader = cmdSelect.ExecuteReader())
				{
					if (reader.Read())
					{
						sopInstanceKey = SqlDataReaderUtil.GetInt64or32(reader, 0);
					}
				}

				dicomFile = null;
				if (sopInstanceKey > 0)
				{
					// Get the file name of the reference image for this study
					dicomFile = GetDicomFileForSOPInstanceKey(sopInstanceKey);
				}
				if (dicomFile != null && readStudyDateTimeFile(dicomFile.FilePath, out fileStudyDate, out fileStudyTime))
				{
					// Only the date integer and the hour, minute and second are compared, so a
					// difference in fractional seconds alone counts as TIME_OK.
					if (fileStudyDate != studyDate || fileStudyTime.Hour != studyTime.Hour || fileStudyTime.Minute != studyTime.Minute || fileStudyTime.Second != studyTime.Second)
					{
						// The file date/time disagrees with the database
						if (fileStudyDate < studyDate || (fileStudyDate == studyDate && fileStudyTime < studyTime))
						{
							// Reached only when the file date is lower, or the date is equal and
							// the file time is earlier. The database is then overwritten and the
							// study is marked TIME_FIXED; a later file value gives TIME_NEWER and
							// leaves the database alone.
							cmdUpdate = new SqlCommand("update DicomWebDB.dbo.Study set StudyDate=@StudyDate, StudyTime=@StudyTime where StudyKey=@StudyKey", mDB);
							cmdUpdate.CommandType = CommandType.Text;
							cmdUpdate.Parameters.AddWithValue("@StudyKey", studyKey);
							cmdUpdate.Parameters.AddWithValue("@StudyDate", fileStudyDate);
							cmdUpdate.Parameters.AddWithValue("@StudyTime", fileStudyTime);
							cmdUpdate.ExecuteNonQuery();
							status = "TIME_FIXED";
							++TimeFixed;
						}
						else
						{
							status = "TIME_NEWER";
						}
					}
					else
					{
						status = "TIME_OK";
					}
				}
				// A status is written for every study, UNKNOWN included, so the next select never
				// returns the same study again.
				cmdUpdate = new SqlCommand("update Validation.dbo.CheckStudy set Status=@Status where StudyKey=@StudyKey", mDB);
				cmdUpdate.CommandType = CommandType.Text;
				cmdUpdate.Parameters.AddWithValue("@Status", status);
				cmdUpdate.Parameters.AddWithValue("@StudyKey", studyKey);
				cmdUpdate.ExecuteNonQuery();

				if ((++Checked % 200) == 0)
				{
					WriteLine(string.Format("{0} studies checked, {1} updated", Checked, TimeFixed));
				}
			}
			// Printing the close counts may be redundant, but it is cheap and a relief to see if and when the process finishes
			// - especially for long processes
			if ((Checked % 200) != 0)
			{
				WriteLine(string.Format("{0} studies checked, {1} updated", Checked, TimeFixed));
			}
		}


        /// <summary>
        /// Holds one study's keys and names. As failItem and failSet, a null field means no
        /// mismatch was recorded.
        /// </summary>
        struct DBEntry
        {
            public int studyKey;
            public string studyInstanceUID;
            public string accessionNumber;
            public string patientID;
            public string patientName;
        }


        /// <summary>
        /// Reads the accession, patient name, patient ID and study UID from the file and compares
        /// each one with dbEntry. Each mismatch stores the file value in failEntry and adds one to
        /// numFailed, which ranges from 0 to 4. It returns true only when all four failEntry fields
        /// are null, so the caller must clear them first. A failed Open throws, and checkDicomTags
        /// turns that into CORRUPT.
        /// </summary>
        private bool readAndCompare(string fileName, ref DBEntry dbEntry, ref DBEntry failEntry, out int numFailed)
        {
            numFailed = 0;
            if (mMergeTagRW == null)
            {
                mMergeTagRW = new DWTagRW();
            }
            // In verify-all mode the whole file is read, not just the header.
            if (!mMergeTagRW.Open(fileName, readUpToPixelDataOnly: !mVerifyAllFiles))
            {
                throw new System.ApplicationException("DWTagRW.Open() failed");
            }
            bool found;
            string accession, patientName, patientID, studyInstance;
            // Closed also when a read throws, before the caller drops the reader.
            try
            {
                // The found flag is not used. A missing tag becomes an empty string, which matches
                // the empty string the batch load uses for a NULL column.
                accession = mMergeTagRW.GetFirstTagValue(0x0008, 0x0050, out found) ?? string.Empty;
                patientName = mMergeTagRW.GetFirstTagValue(0x0010, 0x0010, out found) ?? string.Empty;
                patientID = mMergeTagRW.GetFirstTagValue(0x0010, 0x0020, out found) ?? string.Empty;
                studyInstance = mMergeTagRW.GetFirstTagValue(0x0020, 0x000D, out found) ?? string.Empty;
            }
            finally
            {
                mMergeTagRW.Close(false);
            }

            // Only the file accession is trimmed; the database value is compared exactly as
            // stored.
            accession = accession.Trim();
            if (accession != dbEntry.accessionNumber)
            {
                failEntry.accessionNumber = accession;
                ++numFailed;
            }
            // The study UID and patient ID are compared exactly, including case.
            if (studyInstance != dbEntry.studyInstanceUID)
            {
                failEntry.studyInstanceUID = studyInstance;
                ++numFailed;
            }
            if (patientID != dbEntry.patientID)
            {
                failEntry.patientID = patientID;
                ++numFailed;
            }
            // Uses the same caret cut as the batch load, then compares ignoring case, so a file
            // "Doe^John" matches a database "DOE".
            int indexOfCaret = patientName.IndexOf('^');
            if (indexOfCaret > 0)
            {
                patientName = patientName.Substring(0, indexOfCaret);
            }
            if (!String.Equals(patientName, dbEntry.patientName, StringComparison.OrdinalIgnoreCase))
            {
                failEntry.patientName = patientName;
                ++numFailed;
            }
            return (failEntry.accessionNumber == null && failEntry.studyInstanceUID == null &&
                failEntry.patientID == null && failEntry.patientName == null);
        }


		/// <summary>
		/// Deletes every study marked BAD through the store service's int-key contract, one request
		/// per study. Each study's Status becomes DELETED or FAILED, so every BAD row is handled
		/// once and the loop then ends.
		/// </summary>
		protected void deleteInconsistentStudiesPre7112()
		{
			// One client and one request object are reused for every study.
			wsStorePre7112.wsStoreServiceSoap storeService = new wsStorePre7112.wsStoreServiceSoapClient(wsStorePre7112.wsStoreServiceSoapClient.EndpointConfiguration.wsStoreServiceSoap, "http://localhost:8180/ws/wsStore/wsStore.asmx");
			wsStorePre7112.dtoDeleteEntitiesRequest request = new wsStorePre7112.dtoDeleteEntitiesRequest();
			// The single-element key array is overwritten for each study and reused when writing
			// the status back.
			request.EntityKeys = new int[1];
			request.EntityKeys[0] = 0;
			request.Type = wsStorePre7112.enEntityType.Study;
			int Checked = 0;
			int Failed = 0;
			for (; ; )
			{
				SqlCommand cmdSelect = new SqlCommand(@"select top 1 StudyKey
from Validation.dbo.CheckStudy
where Status = 'BAD' order by StudyKey desc", mDB);
                cmdSelect.CommandType = CommandType.Text;
                using (SqlDataReader reader = cmdSelect.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        break;
                    }
                    request.EntityKeys[0] = reader.GetInt32(0);
                }
				// A response with GeneralSuccess false is counted as FAILED, and the study leaves
				// the BAD set anyway.
				wsStorePre7112.dtoDeleteEntitiesResponse response = storeService.DeleteEntity(request);
				string status = response.GeneralSuccess ? "DELETED" : "FAILED";
				if (!response.GeneralSuccess)
				{
					++Failed;
				}
				SqlCommand cmdUpdate = new SqlCommand("update Validation.dbo.CheckStudy set Status=@Status where StudyKey=@StudyKey", mDB);
				cmdUpdate.CommandType = CommandType.Text;
				cmdUpdate.Parameters.AddWithValue("@Status", status);
				cmdUpdate.Parameters.AddWithValue("@StudyKey", request.EntityKeys[0]);
				cmdUpdate.ExecuteNonQuery();
				if ((++Checked % 200) == 0)
					WriteLine(string.Format("{0} studies deleted, {1} failed", Checked, Failed));
			}
			// Printing the close counts may be redundant, but it is cheap and a relief to see if and when the process finishes
			// - especially for long processes
			if ((Checked % 200) != 0)
				WriteLine(string.Format("{0} studies deleted, {1} failed", Checked, Failed));
		}

		/// <summary>
		/// Does the same as deleteInconsistentStudiesPre7112 but for the newer contract, whose keys
		/// are long.
		/// </summary>
		protected void deleteInconsistentStudies()
		{
			wsStore.wsStoreServiceSoap storeService = new wsStore.wsStoreServiceSoapClient(wsStore.wsStoreServiceSoapClient.EndpointConfiguration.wsStoreServiceSoap, "http://localhost:8180/ws/wsStore/wsStore.asmx");
			wsStore.dtoDeleteEntitiesRequest request = new wsStore.dtoDeleteEntitiesRequest();
			request.EntityKeys = new long[1];
			request.EntityKeys[0] = 0;
			request.Type = wsStore.enEntityType.Study;
			int Checked = 0;
			int Failed = 0;
			for (; ; )
			{
				SqlCommand cmdSelect = new SqlCommand(@"select top 1 StudyKey
from Validation.dbo.CheckStudy
where Status = 'BAD' order by StudyKey desc", mDB);
                cmdSelect.CommandType = CommandType.Text;
                using (SqlDataReader reader = cmdSelect.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        break;
                    }
                    // The int StudyKey from CheckStudy is widened into the long key array.
                    request.EntityKeys[0] = reader.GetInt32(0);
                }
				wsStore.dtoDeleteEntitiesResponse response = storeService.DeleteEntity(request);
				string status = response.GeneralSuccess ? "DELETED" : "FAILED";
				if (!response.GeneralSuccess)
				{
					++Failed;
				}
				SqlCommand cmdUpdate = new SqlCommand("update Validation.dbo.CheckStudy set Status=@Status where StudyKey=@StudyKey", mDB);
				cmdUpdate.CommandType = CommandType.Text;
				cmdUpdate.Parameters.AddWithValue("@Status", status);
				cmdUpdate.Parameters.AddWithValue("@StudyKey", request.EntityKeys[0]);
				cmdUpdate.ExecuteNonQuery();
				if ((++Checked % 200) == 0)
					WriteLine(string.Format("{0} studies deleted, {1} failed", Checked, Failed));
			}
			// Printing the close counts may be redundant, but it is cheap and a relief to see if and when the process finishes
			// - especially for long processes
			if ((Checked % 200) != 0)
				WriteLine(string.Format("{0} studies deleted, {1} failed", Checked, Failed));
		}

		/// <summary>
		/// Creates CheckStudyBadImage when it is missing. Otherwise it passes the table and its
		/// SOPInstanceKey column to SqlDataReaderUtil.EnsureDataSize64InValidationTable_Online.
		/// </summary>
		private void createBadImageTable()
		{
			SqlCommand cmdCheck = new SqlCommand("select case when object_id('Validation.dbo.CheckStudyBadImage') is not null then 1 else 0 end", mDB);
			cmdCheck.CommandType = CommandType.Text;
			// The CASE expression yields an int, so the cast of the scalar holds.
			if ((int)cmdCheck.ExecuteScalar() == 0)
			{
				SqlCommand cmd = new SqlCommand(
					"CREATE TABLE [Validation].[dbo].[CheckStudyBadImage] (SeriesKey int NOT NULL, SOPInstanceKey bigint NOT NULL, Status varchar(3) NULL, SOPInstanceUID varchar(64) NULL, VolumeFile varchar(255) NULL) ON [PRIMARY]", mDB);
				cmd.CommandType = CommandType.Text;
				cmd.ExecuteNonQuery();
			}
			else
			{
				SqlDataReaderUtil.EnsureDataSize64InValidationTable_Online(mDB, "CheckStudyBadImage", "SOPInstanceKey");
			}
		}

		/// <summary>
		/// Ensures the table on the first call of a run, then inserts one row for the image: series
		/// key, image key, mark "B", "X" or "C", SOP UID and a share path built from host, share
		/// and volume file name.
		/// </summary>
		private void addBadImage(DicomFile image, string status)
		{
			if (BadImageCount == 0)
			{
				createBadImageTable();
			}
			BadImageCount += 1;
			String cmdString = ("insert into [Validation].[dbo].[CheckStudyBadImage] (SeriesKey, SOPInstanceKey, Status, SOPInstanceUID, VolumeFile) ");
			// The C# literal produces '\\' in SQL, so the path reads as \\host\share\file. The top
			// 1 with ordering by VolumeFile descending keeps one row when the image appears in
			// several volumes.
			cmdString += ("select top 1 @SeriesKey as SeriesKey, I.SOPInstanceKey, @Status as Status, I.SOPInstanceUID, '\\\\' + S.HostName + '\\' + S.ShareName + '\\' + V.FileName as VolumeFile ");
			cmdString += ("from DicomWebDB.dbo.Image I join Series R on I.SeriesKey = R.SeriesKey ");
            // The newer schema links volumes by series and instance keys, and the older one by
            // series and SOP instance UIDs.
            if (post7_1_14)
            {
                cmdString += ("left outer join VolSeries VR on R.SeriesKey = VR.SeriesKey ");
                cmdString += ("left outer join VolImage VI on VI.VolumeKey = VR.VolumeKey and VI.SOPInstanceKey = I.SOPInstanceKey ");
            }
            else
            {
                cmdString += ("left outer join VolSeries VR on R.SeriesInstanceUID = VR.SeriesInstanceUID ");
                cmdString += ("left outer join VolImage VI on VI.VolumeKey = VR.VolumeKey and VI.SOPInstanceUID = I.SOPInstanceUID ");
            }
            cmdString += ("left outer join Volume V on VI.VolumeKey = V.VolumeKey left outer join StorageVolumes3D S on S.VolumeId = V.VolumeID ");
			cmdString += ("where I.SOPInstanceKey = @SOPInstanceKey order by VolumeFile desc");
			SqlCommand cmdInsert = new SqlCommand(cmdString, mDB);
			cmdInsert.CommandType = CommandType.Text;
			cmdInsert.Parameters.AddWithValue("@SeriesKey", image.SeriesKey);
			cmdInsert.Parameters.AddWithValue("@SOPInstanceKey", image.SOPInstanceKey);
			cmdInsert.Parameters.AddWithValue("@Status", status);
			cmdInsert.ExecuteNonQuery();
        }

		/// <summary>
		/// Reads Common/Version and splits it on dots; fewer than three parts returns false.
		/// "7.1.11" gives true and "7.1.12" gives false, and a non-numeric part makes Convert
		/// throw.
		/// </summary>
		private bool isPre7112()
		{
			// Check version to see if this is a pre 7.1.12 DWDB
			string verValue = getDicomWebConfig("Common", "Version");
			string[] verNumbers = verValue.Split('.');
			if (verNumbers.Length < 3)
			{
				return false;
			}
			int nVerMajor = Convert.ToInt32(verNumbers[0]);
			int nVerMinor = Convert.ToInt32(verNumbers[1]);
			int nVerIP = Convert.ToInt32(verNumbers[2]);
			return nVerMajor < 7 || (nVerMajor == 7 && (nVerMinor < 1 || (nVerMinor == 1 && nVerIP <= 11)));
		}

		/// <summary>
		/// Entry point. The single-study option exits first; otherwise the CheckStudy table is
		/// ensured and then either deletion or one checking pass runs.
		/// </summary>
		public void run()
		{
			if (mStudyInstanceUID != null)
			{
				checkDicomTagsOfStudy(mStudyInstanceUID);
				// Ends the process, so nothing below runs in single-study mode.
				Environment.Exit(0);
			}

			// The table is only created empty here. The loops work on whatever StudyKey rows with
			// NULL Status it holds and finish at once if there are none.
			SqlCommand cmdCheckExists = new SqlCommand("select case when object_id('Validation.dbo.CheckStudy') is not null then 1 else 0 end", mDB);
			cmdCheckExists.CommandType = CommandType.Text;
			if ((int)cmdCheckExists.ExecuteScalar() == 0)
			{
				// Create the validation table
				WriteLine("Creating table Validation.dbo.CheckStudy.");
				// StudyKey is the clustered primary key, so a study appears at most once. The
				// column widths match the parameters in checkDicomTags.
				cmdCheckExists = new SqlCommand("create table [Validation].[dbo].[CheckStudy] " +
					"( StudyKey int" +
					", [Status] varchar(32)" +
					", PatientID varchar(64)" +
					", PatientName varchar(324)" +
					", StudyInstanceUID varchar(64)" +
					", AccessionNumber varchar(32)" +
					"constraint PK_CheckStudy_StudyKey primary key clustered (StudyKey asc))", mDB);
				cmdCheckExists.CommandType = CommandType.Text;
				cmdCheckExists.ExecuteNonQuery();
			}

			// Only studies marked BAD are deleted; CORRUPT studies are never deleted on this path.
			if (mDeleteInconsistentStudies)
			{
				// DELETE DATA
				cmdCheckExists = new SqlCommand("select count(1) from Validation.dbo.CheckStudy where Status = 'BAD'", mDB);
				cmdCheckExists.CommandType = CommandType.Text;
				int numBadStudies = (int)cmdCheckExists.ExecuteScalar();
				WriteLine(string.Format("Found {0} studies with status 'BAD'.", numBadStudies));
				WriteLine("Deleting...");
				// Older services take int keys, newer ones long keys.
				if (isPre7112())
				{
					deleteInconsistentStudiesPre7112();
				}
				else
				{
					deleteInconsistentStudies();
				}
			}
			else
			{
				// Find how many we are going to check
				cmdCheckExists = new SqlCommand("select count(1) from Validation.dbo.CheckStudy where Status is NULL", mDB);
				cmdCheckExists.CommandType = CommandType.Text;
				// The count is used only for the message below; the check loops query the table
				// themselves.
				NumStudiesToCheck = (int)cmdCheckExists.ExecuteScalar();
				if (NumStudiesToCheck == 1)
				{
					WriteLine("Found 1 study to check.");
				}
				else
				{
					WriteLine(string.Format("Found {0} studies to check.", NumStudiesToCheck));
				}

				// CHECK STUDIES
				if (mCheckStudyDateTime)
				{
					WriteLine("Checking study date/time...");
					checkStudyDateTime();
				}
				else
				{
					WriteLine("Checking study instance UIDs...");
					checkDicomTags();
				}
			}
			WriteLine("Done.");
		}
	}
}
