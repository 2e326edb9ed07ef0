/*
 * Tests the tools that only read and write the PACS databases: Prefetch, UpdateFiles, PruneArchive
 * in dry-run mode, FixAuditTrails and AutoRouting. Each test seeds rows, runs the tool and checks
 * either its printed summary or the rows it queued, changed or left alone. Tools that work from a
 * Validation table (PatchStudy, AutoRoute) are run once first so that table exists, and the test
 * then queues study keys into it.
 */
using System;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Jobs that need only the databases: Prefetch, PruneArchive --dryrun, UpdateFiles, FixAuditTrails, AutoRouting.</summary>
    public class DatabaseJobTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        [Fact]
        public void PrefetchQueuesOneJobPerStudyInRangeUpToTheMaximum()
        {
            t.Exec("insert into Patient (PatientName, PatientID, PatientBirthDate, PatientSex) values ('Doe^Jane', 'P1', '1965-03-02', 'F')");
            // Three of the four study dates fall in January 2024. 20240301 lies outside the range.
            foreach (int date in new[] { 20240101, 20240105, 20240110, 20240301 })
                t.Exec("insert into Study (PatientKey, StudyInstanceUID, StudyDate) values (1, @p0, @p1)", "1.2." + date, date);

            // Three studies are in range, but --max-num-series 2 caps the count, so two jobs are
            // expected.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.Prefetch", "--db", ".", "--start-date", "20240101", "--stop-date", "20240131", "--max-num-series", "2");

            Assert.Contains("Inserting prefetch jobs for 2 studies.", output);
            Assert.Equal(2, t.Count("select count(*) from Job where Type = 'PF' and Status = 'N'"));
            // The prefetch rows carry the patient's birth date as yyyyMMdd and refer only to
            // studies in the range.
            Assert.Equal(2, t.Count("select count(*) from PrefetchJob P join Job J on P.JobID = J.JobID where P.PatientBirthDate = '19650302' and P.StudyKey in (1, 2, 3)"));
        }
    
        /// <summary>
        /// Each call adds a new patient, study and series. The max() subqueries attach every row to
        /// the one just inserted, so repeated calls do not mix up keys.
        /// </summary>
        void AddStudyWithImages(string suid, int images)
        {
            t.Exec("insert into Patient (PatientName, PatientID, PatientBirthDate, PatientSex) values ('Doe^John', 'P7', '1970-01-02', 'M')");
            t.Exec("insert into Study (PatientKey, StudyInstanceUID, AccessionNumber, StudyDescription) values ((select max(PatientKey) from Patient), @p0, 'ACC1', 'Chest')", suid);
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID) values ((select max(StudyKey) from Study), @p0)", suid + ".1");
            for (int i = 0; i < images; i++)
                t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, QAKey) values ((select max(SeriesKey) from Series), (select max(StudyKey) from Study), @p0, null)", suid + ".1." + i);
        }

        [Fact]
        public void UpdateFilesRestartCreatesThenEmptiesThePatchStudyQueue()
        {
            // The first --restart on an empty setup still ends with "Done.".
            Assert.Contains("Done.", t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--restart"));
            t.ExecOn(".", "Validation", "insert into PatchStudy (StudyKey, Status) values (5, 1)");
            // A second --restart clears whatever the queue holds, including the row with Status 1.
            t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--restart");
            Assert.Equal(0, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from PatchStudy")));
        }

        [Fact]
        public void UpdateFilesQueuesTagRewriteJobsForQueuedStudies()
        {
            AddStudyWithImages("1.2.3", 3);
            t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--restart");
            t.ExecOn(".", "Validation", "insert into PatchStudy (StudyKey) values (1)");

            // Without --tags-to-update, nothing is queued and the study's Status stays unset.
            Assert.Contains("No tags to be updated.", t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles"));
            Assert.Equal(0, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from PatchStudy where Status = 1")));

            // The job settings give 3 for --tags-to-update and 10 for --max.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--tags-to-update", "3", "--max", "10");
            Assert.Contains("Found 1 study to update.", output);
            // One job covers the whole study. Its pending count equals the study's 3 images, and
            // its XML carries the patient name.
            Assert.Equal(1, t.Count("select count(*) from Job where Type = 'OMA' and PendingObjectCount = 3 and XML like '%Doe^John%'"));
            Assert.Equal(3, t.Count("select count(*) from ObjectManipJob O join Job J on O.JobID = J.JobID"));
            // The queued study is marked with Status 1 once its jobs exist.
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from PatchStudy where StudyKey = 1")));
        }

        [Fact]
        public void UpdateFilesWritesQaRowsWhenTheQaTableExists()
        {
            AddStudyWithImages("1.2.4", 2);
            // Once a QA table exists, the tool also records the change there.
            t.Exec("create table QA (QAKey int identity(1,1) not null primary key, PreQAKey int, Content nvarchar(max))");
            t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--restart");
            t.ExecOn(".", "Validation", "insert into PatchStudy (StudyKey) values (1)");

            t.Run("ElvaLor.PACS.Tools.FixUp.UpdateFiles", "--tags-to-update", "1");

            // One QA row per study is expected, with no PreQAKey, holding the patient data.
            Assert.Equal(1, t.Count("select count(*) from QA where PreQAKey is null and Content like '%Doe^John%'"));
            // Both images are linked to that QA row through QAKey.
            Assert.Equal(2, t.Count("select count(*) from Image I join QA Q on I.QAKey = Q.QAKey"));
            Assert.Equal(2, t.Count("select count(*) from ObjectManipJob"));
        }
    
        [Fact]
        public void PruneArchiveDryRunTotalsFullyCommittedStudiesBeforeTheDate()
        {
            // The cutoff is 2020-03-15. This patient was inserted at 18:00 on that same day and is
            // still counted as before the cutoff.
            t.Exec("insert into Patient (PatientID, Insertion) values ('OLD', '2020-03-15 18:00:00')");
            t.Exec("insert into Patient (PatientID, Insertion) values ('NEW', '2021-01-01 00:00:00')");
            // study 1: old patient, both images committed; study 2: old patient, one of two; study 3: new patient
            t.Exec("insert into Study (PatientKey, StudyInstanceUID, ImageCount) values (1, '1.1', 2), (1, '1.2', 2), (2, '1.3', 1)");
            t.Exec("insert into Image (StudyKey) values (1), (1), (2), (2), (3)");
            // Commit rows are keyed by image key 1 to 5. Image 4 has State 1 while all the others
            // have 2, so study 2 is only partly committed.
            t.Exec("insert into ExStorageCommit (SOPInstanceKey, State) values (1, 2), (2, 2), (3, 2), (4, 1), (5, 2)");

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.PruneArchive", "--before-patient-insertion-date", "2020-03-15", "--dryrun");

            // Only study 1 qualifies: old patient and both images committed. That gives 1 study
            // with 2 images.
            Assert.Contains("1 studies with a total of 2 images would be deleted!", output);
            // In dry-run mode, all three studies stay in place.
            Assert.Equal(3, t.Count("select count(*) from Study"));
            // A date written as day.month.year is rejected.
            Assert.Contains("Invalid date", t.Run("ElvaLor.PACS.Tools.FixUp.PruneArchive", "--before-patient-insertion-date", "15.03.2020", "--dryrun"));
        }

        void AddAuditEvents()
        {
            // ContentFormat lists the expected fields separated by spaces: two for event type 1006
            // and five for 2003.
            t.ExecOn(".", "DicomWebTrace", @"insert into EventDescription (EventTypeID, Description, ContentFormat, Version) values
                (1006, 'Get and Load Prefetch List', 'Protocol StudyInstanceUID', 1),
                (2003, 'Installed', 'DataLogHostID LogAlways ServerLog OtherLog Version', 2)");
            // "no protocol 1.2.3" has three words where 1006 expects two, while "CT 1.2.4" fits.
            // The 2003 content does not match its five fields.
            t.ExecOn(".", "DicomWebTrace", @"insert into Event (EventTypeID, Content, Version, TimeStamp) values
                (1006, 'no protocol 1.2.3', 1, '2024-03-05 10:00:00'),
                (1006, 'CT 1.2.4', 1, '2024-03-06 10:00:00'),
                (2003, 'Host1 Bool:1 """" """" 5.7.7.7 x y', 2, '2024-03-20 10:00:00')");
        }

        [Fact]
        public void FixAuditTrailsRepairsAndDeletesMalformedEvents()
        {
            AddAuditEvents();
            // a version 1 QA event two fields short whose last field has no "Name:" part cannot be restructured
            t.ExecOn(".", "DicomWebTrace", "insert into EventDescription (EventTypeID, Description, ContentFormat, Version) values (2009, 'QA Report', 'Host ContentName Attr Value 2', 1)");
            // "Host1 Report" has two fields where five are expected.
            t.ExecOn(".", "DicomWebTrace", "insert into Event (EventTypeID, Content, Version, TimeStamp) values (2009, 'Host1 Report', 1, '2024-03-07 10:00:00')");

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.FixAuditTrails", "--server", ".");

            // Only the first 1006 event is counted as having the wrong argument count. The second
            // one fits.
            Assert.Contains("Database contains 1 events of ID 1006 with wrong argument count", output);
            Assert.Contains("Fixing audit trails done - updated 2 events in total", output);
            // The extra words are joined into one quoted argument, which brings the event back to
            // two fields.
            Assert.Equal("\"no protocol\" 1.2.3", t.ScalarOn(".", "DicomWebTrace", "select Content from Event where ID = 1"));
            // The 2003 event is deleted rather than repaired. Together with the repaired 1006
            // event, this makes the 2 updates reported.
            Assert.Equal(0, Convert.ToInt32(t.ScalarOn(".", "DicomWebTrace", "select count(*) from Event where EventTypeID = 2003")));
            // The 2009 event is left exactly as it was.
            Assert.Equal("Host1 Report", t.ScalarOn(".", "DicomWebTrace", "select Content from Event where EventTypeID = 2009"));
        }

        [Fact]
        public void FixAuditTrailsCheckOnlyCountsWithoutChanging()
        {
            AddAuditEvents();

            // --check-only reports the same two events as the repair does.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.FixAuditTrails", "--check-only");

            Assert.Contains("Checking audit trails done - 2 events would have been updated in total", output);
            // Content is unchanged and no event was deleted.
            Assert.Equal("no protocol 1.2.3", t.ScalarOn(".", "DicomWebTrace", "select Content from Event where ID = 1"));
            Assert.Equal(3, Convert.ToInt32(t.ScalarOn(".", "DicomWebTrace", "select count(*) from Event")));
        }

        void AddRoutingData()
        {
            // Volume 1 has the local path D:\Images, and raid directory 1 is \\arch\raid1. Routed
            // file paths are built from these two roots.
            t.Exec("insert into StorageVolumes (HostName, ShareName, LocalName) values ('pacs1', 'images', 'D:\\Images')");
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\arch\\raid1')");
            t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName) values (1, 'a\\f1.dcm')");
            t.Exec("insert into Study (StudyInstanceUID) values ('1.1'), ('1.2')");
            // study 1: one online image (level-1 copy) and one archived image; study 2: one online image
            t.Exec(@"insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, ArchiveLocator, DataSource) values
                (11, 1, '1.1.1', '2024\01', 'dcm', 1, 5, 'MOD1'), (11, 1, '1.1.2', '2024\01', 'dcm', 1, 1, 'MOD1'), (21, 2, '1.2.1', '2024\02', 'dcm', 1, null, 'MOD2')");
            t.Exec("insert into ImageCompressionLevel (SOPInstanceKey, CompressionLevel) values (1, 1), (3, 1)");
            // This run happens before the queue rows are inserted, so the Validation AutoRoute
            // table exists for the inserts that follow.
            t.Run("ElvaLor.PACS.Tools.FixUp.AutoRouting");
            t.ExecOn(".", "Validation", "insert into AutoRoute (StudyKey, DestAET) values (1, 'STORE1')");
            // Study 2 is queued without a destination AE title.
            t.ExecOn(".", "Validation", "insert into AutoRoute (StudyKey) values (2)");
        }

        [Fact]
        public void AutoRoutingQueuesRoutingForEachQueuedStudy()
        {
            AddRoutingData();

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.AutoRouting", "--db", ".");

            Assert.Contains("1: Scheduled routing for 2 images.", output);
            Assert.Contains("2: Scheduled routing for 1 image.", output);
            // Image 1 is routed from the online copy: local path, Level1, FilePath, then SOP UID
            // plus "_dcm". It uses RuleId 0 with the given destination.
            Assert.Equal(1, t.Count("select count(*) from RoutingObject where DestAET = 'STORE1' and RuleId = 0 and FilePath = 'D:\\Images\\Level1\\2024\\01\\1.1.1_dcm'"));
            // Image 2 is routed from the archive: raid directory plus the mapped file name.
            Assert.Equal(1, t.Count("select count(*) from RoutingObject where DestAET = 'STORE1' and FilePath = '\\\\arch\\raid1\\a\\f1.dcm'"));
            // For study 2, which has no destination, the test expects a RuleId 1 row for image 3
            // with three retries.
            Assert.Equal(1, t.Count("select count(*) from RoutingObject where RuleId = 1 and SopInstanceKey = 3 and RetriesLeft = 3"));
            // Both queued studies are marked DONE.
            Assert.Equal(2, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from AutoRoute where Status = 'DONE'")));
        }

        [Fact]
        public void AutoRoutingDryRunOnlyReports()
        {
            AddRoutingData();

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.AutoRouting", "--dryrun");

            // The dry run prints what it would have scheduled and writes no routing rows.
            Assert.Contains("2: Would have scheduled routing for 1 image.", output);
            Assert.Equal(0, t.Count("select count(*) from RoutingObject"));
            // the queue is left for the real run
            Assert.Equal(2, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from AutoRoute where Status is null")));
            t.Run("ElvaLor.PACS.Tools.FixUp.AutoRouting");
            // The real run afterwards schedules all three images.
            Assert.Equal(3, t.Count("select count(*) from RoutingObject"));
        }
    }
}
