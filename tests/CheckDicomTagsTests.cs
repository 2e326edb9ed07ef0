/*
 * Tests the CheckDicomTag tool by comparing the DICOM headers in image files with the values
 * stored in the database. AddStudy seeds a patient, study, series and image, and writes the file
 * either on the online share or in the archive raid directory. Volumes registers both roots so the
 * tool can resolve those paths. Most tests make a first run without arguments before filling
 * Validation.dbo.CheckStudy, and then read the per-study Status the tool writes back.
 */
using System;
using System.IO;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>CheckDicomTags: DICOM headers of online (\\host\share) and archived files against the database.</summary>
    public class CheckDicomTagsTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        /// <summary>
        /// xUnit builds a new instance of this class for every test and disposes it afterwards, so
        /// no seeded rows or files carry over from one test to the next.
        /// </summary>
        public void Dispose() => t.Dispose();

        /// <summary>
        /// Builds the online location of an image from the share root, the Level1 folder, the
        /// image's FilePath and the SOP UID with a "_dcm" suffix. For example, "2024/1" and
        /// "1.2.3.1.1" give unc/pacs1/images/Level1/2024/1/1.2.3.1.1_dcm.
        /// </summary>
        string Online(string filePath, string sop) => Path.Combine(t.Dir, "unc", "pacs1", "images", "Level1", filePath, sop + "_dcm");

        /// <summary>A study with one series and one image; the file is written with the given header values.</summary>
        int AddStudy(string suid, string patientId, string accession, string filePatientId, string fileAccession,
            bool archived = false, string fileDate = "20240105", string fileTime = "101500")
        {
            t.Exec("insert into Patient (PatientName, PatientID) values ('Doe^Jane', @p0)", patientId);
            // The newest patient key is also used as the study key, and later as the series key.
            // This only holds while every patient gets exactly one study and one series, inserted
            // in the same order.
            int study = t.Count("select max(PatientKey) from Patient");
            // The database keeps StudyDate 20240110 and a StudyTime whose date part is 1999-11-30.
            // The date-time test compares the file's date against these values.
            t.Exec("insert into Study (PatientKey, StudyInstanceUID, AccessionNumber, StudyDate, StudyTime) values (@p0, @p1, @p2, 20240110, '1999-11-30 12:00:00.000')", study, suid, accession);
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID, Modality, SeriesNumber) values (@p0, @p1, 'CT', 1)", study, suid + ".1");
            // There is one image per study, and its SOP UID is the study UID plus ".1.1", for
            // example 1.2.10.1.1.
            string sop = suid + ".1.1";
            string file;
            if (archived)
            {
                // For an archived image, a file mapping is created under raid directory 1. The new
                // FileMappingID is then stored as the image's ArchiveLocator, and FilePath is left
                // null.
                t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName) values (1, @p0)", sop + ".dcm");
                long locator = Convert.ToInt64(t.ScalarOn(".", "DicomWebArchive", "select max(FileMappingID) from JBFileMappings"));
                t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, DataSource, ArchiveLocator) values (@p0, @p0, @p1, null, 'dcm', 1, 'MOD', @p2)", study, sop, locator);
                // Matches the raid directory that Volumes registers, so the tool finds the
                // archived file under unc/arch/raid1.
                file = Path.Combine(t.Dir, "unc", "arch", "raid1", sop + ".dcm");
            }
            else
            {
                // The FilePath uses a backslash and the study key, for example 2024\1. Online() is
                // called with the same folder written with a forward slash.
                t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, DataSource, FileSizeKB) values (@p0, @p0, @p1, @p2, 'dcm', 1, 'MOD', 1)", study, sop, "2024\\" + study);
                file = Online("2024/" + study, sop);
            }
            // When filePatientId is null, no file is written at all. This is how a study whose
            // image cannot be read is produced, and the test expects it to be reported as CORRUPT.
            if (filePatientId != null)
            {
                // The header starts out with the given patient ID, study UID, SOP UID, study date
                // and study time.
                DicomFiles.Write(file, "Doe^Jane", filePatientId, suid, sop, fileDate, fileTime);
                var rw = new MilaRen.DicomWeb.cmpDWTagRW.DWTagRW();
                rw.Open(file);
                // Tag (0008,0050) is the DICOM Accession Number. It is rewritten separately so the
                // file can disagree with the database on accession alone, for example "WRONG"
                // against "A2".
                rw.SetFirstTagValue(0x0008, 0x0050, fileAccession);
                rw.Close(true);
            }
            return study;
        }

        /// <summary>
        /// Registers online volume 1 on host pacs1, share images, and raid directory 1 in the
        /// archive database. The image rows that AddStudy creates refer to both.
        /// </summary>
        void Volumes()
        {
            t.Exec("insert into StorageVolumes (HostName, ShareName, LocalName) values ('pacs1', 'images', 'D:\\\\images')");
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\\\\\arch\\\\raid1')");
        }

        /// <summary>
        /// Reads the result that the tool stored for one study in the Validation CheckStudy table.
        /// </summary>
        string Status(int study) => (string)t.ScalarOn(".", "Validation", "select Status from CheckStudy where StudyKey = @p0", study);

        [Fact]
        public void UidComparesEachSeriesWithTheDatabase()
        {
            Volumes();
            AddStudy("1.2.3", "P1", "A1", "P1", "A1");
            // Adds a second series, with key 2, to study 1. Its image's header names patient
            // "OTHER" while the database says P1.
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID, Modality, SeriesNumber) values (1, '1.2.3.2', 'CT', 2)");
            t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, DataSource, FileSizeKB) values (2, 1, '1.2.3.2.1', '2024\\\\1', 'dcm', 1, 'MOD', 1)");
            DicomFiles.Write(Online("2024/1", "1.2.3.2.1"), "Doe^Jane", "OTHER", "1.2.3", "1.2.3.2.1");

            // With --uid, the tool checks one study by its instance UID and prints its result
            // instead of using the queue table.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--uid", "1.2.3");

            // A series whose headers match is printed as its UID alone on a line.
            Assert.Contains("1.2.3.1\n", output);
            // A mismatch is printed as series UID, tag name, database value and file value,
            // separated by backslashes.
            Assert.Contains("1.2.3.2\\Patient ID\\P1\\OTHER", output);
        }

        [Fact]
        public void QueuedStudiesGetOkBadOrCorrupt()
        {
            Volumes();
            int ok = AddStudy("1.2.10", "P1", "A1", "P1", "A1");
            int bad = AddStudy("1.2.11", "P2", "A2", "P2", "WRONG");
            int corrupt = AddStudy("1.2.12", "P3", "A3", null, null);
            int archived = AddStudy("1.2.13", "P4", "A4", "P4", "A4", archived: true);
            // A run without arguments only creates the queue table. The studies have to be queued
            // after that.
            Assert.Contains("Creating table Validation.dbo.CheckStudy.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag"));
            t.ExecOn(".", "Validation", "insert into CheckStudy (StudyKey) values (@p0), (@p1), (@p2), (@p3)", ok, bad, corrupt, archived);

            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--db", ".");

            Assert.Equal("OK", Status(ok));
            Assert.Equal("BAD", Status(bad));
            // For a BAD study, the accession number read from the file is stored next to the
            // status.
            Assert.Equal("WRONG", t.ScalarOn(".", "Validation", "select AccessionNumber from CheckStudy where StudyKey = @p0", bad));
            Assert.Equal("CORRUPT", Status(corrupt));
            // The archived study's file is found through its ArchiveLocator and the raid
            // directory, and it passes like an online file.
            Assert.Equal("OK", Status(archived));
        }

        [Fact]
        public void VerifyListsBadImages()
        {
            Volumes();
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag");
            int bad = AddStudy("1.2.11", "P2", "A2", "P2", "WRONG");
            t.ExecOn(".", "Validation", "insert into CheckStudy (StudyKey) values (@p0)", bad);

            // --verify also records each offending image in CheckStudyBadImage, keyed by SOP UID.
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--verify");

            Assert.Equal("BAD", Status(bad));
            Assert.Equal("B", t.ScalarOn(".", "Validation", "select Status from CheckStudyBadImage where SOPInstanceUID = '1.2.11.1.1'"));
        }

        [Fact]
        public void CheckStudyDateTimeTakesAnEarlierDateFromTheFile()
        {
            Volumes();
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag");
            // The file date 20240105 10:15 is earlier than the database's StudyDate 20240110.
            int earlier = AddStudy("1.2.20", "P1", "A1", "P1", "A1", fileDate: "20240105", fileTime: "101500");
            // The file date 20240111 is later than the database date, so the study should be left
            // unchanged.
            int later = AddStudy("1.2.21", "P2", "A2", "P2", "A2", fileDate: "20240111", fileTime: "080000");
            t.ExecOn(".", "Validation", "insert into CheckStudy (StudyKey) values (@p0), (@p1)", earlier, later);

            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--check-study-date-time");

            // The date is taken from the file (20240105). Only the time of day of StudyTime is
            // replaced, so its 1999-11-30 date part stays as it was.
            Assert.Equal("TIME_FIXED", Status(earlier));
            Assert.Equal(20240105, t.Count("select StudyDate from Study where StudyKey = @p0", earlier));
            Assert.Equal(new DateTime(1999, 11, 30, 10, 15, 0), t.Scalar("select StudyTime from Study where StudyKey = @p0", earlier));
            // A newer date in the file is only reported as TIME_NEWER, and StudyDate keeps
            // 20240110.
            Assert.Equal("TIME_NEWER", Status(later));
            Assert.Equal(20240110, t.Count("select StudyDate from Study where StudyKey = @p0", later));
        }
    }
}
