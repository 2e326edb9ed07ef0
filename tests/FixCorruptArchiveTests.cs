/*
 * Runs the FixCorruptArchive tool through ToolRunner against seeded databases. Archive registers
 * raid directory 1, the Validation tables and storage volume 1. ArchivedImage adds a mapping row,
 * the patient-to-image rows and a raid file with matching tags, and OnlineCopy places a Level1
 * copy on the volume. Each test adds BadImages or ArchiveOrphaned rows, runs the tool with its
 * options, then checks the Fixed and check columns, the mapping rows and the files.
 */
using System;
using System.IO;
using MilaRen.DicomWeb.cmpDWTagRW;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>FixCorruptArchive on BadImages and ArchiveOrphaned rows in Validation.</summary>
    public class FixCorruptArchiveTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        /// <summary>
        /// UNC paths resolve below t.Dir/unc, because ToolRunner sets WINFS_UNC_ROOT there.
        /// </summary>
        string Raid => Path.Combine(t.Dir, "unc", "arch", "raid1");

        void Archive()
        {
            // The first JBRaidDir row; mapping and orphan rows refer to it as RaidDirID 1.
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\\\\\arch\\\\raid1')");
            t.ExecOn(".", "Validation", "create table BadImages (ArchiveLocator bigint, Status varchar(16))");
            t.ExecOn(".", "Validation", "create table ArchiveOrphaned (RaidDirID int, FileName varchar(256))");
            // Volume 1, host pacs1, share images: OnlineCopy uses it as VolumeID 1.
            t.Exec("insert into StorageVolumes (HostName, ShareName) values ('pacs1', 'images')");
        }

        /// <summary>An archived image whose archive file holds the database's values.</summary>
        long ArchivedImage(string sop, long storedSize)
        {
            // The stored size and a checksum of 0 do not match the file written below, so the
            // checksum fix has something to correct. The new mapping's ID becomes the image's
            // ArchiveLocator.
            t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName, FileSizeInByte, Checksum) values (1, @p0, @p1, 0)", sop + ".dcm", storedSize);
            long locator = Convert.ToInt64(t.ScalarOn(".", "DicomWebArchive", "select max(FileMappingID) from JBFileMappings"));
            // Each call adds a new patient, study and series, linked to each other through the max
            // key just inserted.
            t.Exec("insert into Patient (PatientName, PatientID, PatientBirthDate, PatientSex) values ('Doe^Jane', 'P1', '1965-03-02', 'F')");
            t.Exec("insert into Study (PatientKey, StudyInstanceUID, AccessionNumber, StudyDescription, ReferringPhysiciansName) values ((select max(PatientKey) from Patient), '1.2.3', 'A1', 'Chest', 'Dr^Who')");
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID) values ((select max(StudyKey) from Study), '1.2.3.1')");
            t.Exec("insert into Image (SeriesKey, StudyKey, PatientKey, SOPInstanceUID, ArchiveLocator) values ((select max(SeriesKey) from Series), (select max(StudyKey) from Study), (select max(PatientKey) from Patient), @p0, @p1)", sop, locator);
            string file = Path.Combine(Raid, sop + ".dcm");
            DicomFiles.Write(file, "Doe^Jane", "P1", "1.2.3", sop);
            var rw = new DWTagRW();
            rw.Open(file);
            // These tags carry the same values as the database rows, with the birth date written
            // as 19650302 for 1965-03-02, so the archive file matches the database.
            rw.SetFirstTagValue(0x0008, 0x0050, "A1");
            rw.SetFirstTagValue(0x0008, 0x1030, "Chest");
            rw.SetFirstTagValue(0x0008, 0x0090, "Dr^Who");
            rw.SetFirstTagValue(0x0010, 0x0030, "19650302");
            rw.SetFirstTagValue(0x0010, 0x0040, "F");
            rw.Close(true);
            return locator;
        }

        /// <summary>The image's Level1 online copy: its archive file under the given patient name.</summary>
        void OnlineCopy(long locator, string sop, string patientName)
        {
            // With VolumeID 1, FilePath 2024, Suffix dcm and compression level 1, the online file
            // is unc/pacs1/images/Level1/2024/<sop>_dcm, the path built below.
            t.Exec("update Image set VolumeID = 1, FilePath = '2024', Suffix = 'dcm' where ArchiveLocator = @p0", locator);
            t.Exec("insert into ImageCompressionLevel (SOPInstanceKey, CompressionLevel) select SOPInstanceKey, 1 from Image where ArchiveLocator = @p0", locator);
            string online = Path.Combine(t.Dir, "unc", "pacs1", "images", "Level1", "2024", sop + "_dcm");
            Directory.CreateDirectory(Path.GetDirectoryName(online));
            File.Copy(Path.Combine(Raid, sop + ".dcm"), online);
            var rw = new DWTagRW();
            rw.Open(online);
            // A patient name other than "Doe^Jane" makes the online copy differ from the archive
            // file.
            rw.SetFirstTagValue(0x0010, 0x0010, patientName);
            rw.Close(true);
        }

        [Fact]
        public void FixChecksumUpdatesSizeAndCrcOfMatchingFiles()
        {
            Archive();
            long locator = ArchivedImage("1.2.3.1.1", 1);
            long noOnline = ArchivedImage("1.2.3.1.5", 1);
            long differs = ArchivedImage("1.2.3.1.4", 1);
            OnlineCopy(locator, "1.2.3.1.1", "Doe^Jane");
            OnlineCopy(differs, "1.2.3.1.4", "Roe^Richard");
            // locator 99 has no mapping row: it is skipped and the rest are still fixed
            t.ExecOn(".", "Validation", "insert into BadImages (ArchiveLocator, Status) values (99, 'CHECKSUM'), (@p0, 'WRONG SIZE'), (@p1, 'CHECKSUM'), (@p2, 'WRONG SIZE')", locator, noOnline, differs);

            // The dry run changes nothing: all three mappings keep size 1 and all four BadImages
            // rows stay unfixed.
            t.Run("ElvaLor.PACS.Tools.Fixup.FixCorruptArchive", "--fix-checksum", "--dryrun");
            Assert.Equal(3, t.Count("select count(*) from DicomWebArchive.dbo.JBFileMappings where FileSizeInByte = 1"));
            Assert.Equal(4, t.Count("select count(*) from Validation.dbo.BadImages where Fixed is null"));

            t.Run("ElvaLor.PACS.Tools.Fixup.FixCorruptArchive", "--fix-checksum");

            byte[] content = File.ReadAllBytes(Path.Combine(Raid, "1.2.3.1.1.dcm"));
            Assert.Equal((long)content.Length, t.ScalarOn(".", "DicomWebArchive", "select FileSizeInByte from JBFileMappings where FileMappingID = @p0", locator));
            // The expected checksum is the CRC-32 of the raid file's bytes, computed by
            // ToolRunner.Crc32.
            Assert.Equal((long)ToolRunner.Crc32(content), t.ScalarOn(".", "DicomWebArchive", "select Checksum from JBFileMappings where FileMappingID = @p0", locator));
            // Packs three columns into one number, one decimal digit each. The image with a
            // matching online copy gives 111. The one without an online copy gives 121 and is
            // still fixed. The one whose online copy has another patient name gives 100, unfixed,
            // and its mapping keeps size 1.
            string flags = "select FileCheck * 100 + OnlineCheck * 10 + Fixed from BadImages where ArchiveLocator = @p0";
            Assert.Equal(111, t.ScalarOn(".", "Validation", flags, locator));
            Assert.Equal(121, t.ScalarOn(".", "Validation", flags, noOnline));
            Assert.Equal(100, t.ScalarOn(".", "Validation", flags, differs));
            Assert.Equal(1L, t.ScalarOn(".", "DicomWebArchive", "select FileSizeInByte from JBFileMappings where FileMappingID = @p0", differs));
        }

        [Fact]
        public void DeleteOrphansDeletesTheFiles()
        {
            Archive();
            Directory.CreateDirectory(Raid);
            // orphan.dcm exists and ends with Fixed 1 once deleted. gone.dcm has no file and ends
            // with Fixed 2.
            File.WriteAllText(Path.Combine(Raid, "orphan.dcm"), "x");
            t.ExecOn(".", "Validation", "insert into ArchiveOrphaned (RaidDirID, FileName) values (1, 'orphan.dcm'), (1, 'gone.dcm')");

            t.Run("ElvaLor.PACS.Tools.Fixup.FixCorruptArchive", "--delete-orphans");

            Assert.False(File.Exists(Path.Combine(Raid, "orphan.dcm")));
            Assert.Equal(1, t.ScalarOn(".", "Validation", "select Fixed from ArchiveOrphaned where FileName = 'orphan.dcm'"));
            Assert.Equal(2, t.ScalarOn(".", "Validation", "select Fixed from ArchiveOrphaned where FileName = 'gone.dcm'"));
        }

        [Fact]
        public void RemoveDeletedDropsTheMappingAndDeleteMissingTheImage()
        {
            Archive();
            long deleted = ArchivedImage("1.2.3.1.2", 10);
            long missing = ArchivedImage("1.2.3.1.3", 10);
            // The DELETED row's locator has no Image row left. The tool is expected to drop its
            // mapping with Fixed 1, and to drop both the mapping and the Image row of the MISSING
            // one with Fixed 2.
            t.Exec("delete from Image where ArchiveLocator = @p0", deleted);
            t.ExecOn(".", "Validation", "insert into BadImages (ArchiveLocator, Status) values (@p0, 'DELETED'), (@p1, 'MISSING')", deleted, missing);

            t.Run("ElvaLor.PACS.Tools.Fixup.FixCorruptArchive", "--remove-deleted", "--delete-missing");

            Assert.Equal(0, Convert.ToInt32(t.ScalarOn(".", "DicomWebArchive", "select count(*) from JBFileMappings")));
            Assert.Equal(0, t.Count("select count(*) from Image"));
            Assert.Equal(1, t.ScalarOn(".", "Validation", "select Fixed from BadImages where Status = 'DELETED'"));
            Assert.Equal(2, t.ScalarOn(".", "Validation", "select Fixed from BadImages where Status = 'MISSING'"));
        }
    }
}
