/*
 * Integration tests that run CheckArchive and FixCorruptArchive through ToolRunner. Each test
 * writes archive files under a raid folder in the runner's directory and adds matching rows to
 * DicomWebArchive and the image database, then reads the findings back from Validation. Mapped is
 * the shared setup step: it writes one file, records its mapping and, by default, an Image row
 * pointing at it. Each test gets its own ToolRunner, which is disposed after the test.
 */
using System;
using System.IO;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>CheckArchive: archive files against DicomWebArchive, findings for FixCorruptArchive.</summary>
    public class CheckArchiveTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        /// <summary>
        /// Files for the raid directory whose UNC path ends in arch\raid1 are written here, and the
        /// tests expect the tools to find them at this place.
        /// </summary>
        string Raid => Path.Combine(t.Dir, "unc", "arch", "raid1");

        /// <summary>A mapped file; size and checksum stored as given, or right when null.</summary>
        long Mapped(string name, string content, long? size = null, long? crc = null, bool withImage = true)
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
            string path = Path.Combine(Raid, name.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            // When size or crc is null, the file's real length and ToolRunner.Crc32 of its bytes
            // are stored, so the mapping matches the file unless the caller overrides one value.
            t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName, FileSizeInByte, Checksum) values (1, @p0, @p1, @p2)", name, size ?? data.Length, crc ?? ToolRunner.Crc32(data));
            // The new mapping's ID is read back as the largest FileMappingID, which relies on IDs
            // growing with each insert; it becomes the Image's ArchiveLocator.
            long locator = Convert.ToInt64(t.ScalarOn(".", "DicomWebArchive", "select max(FileMappingID) from JBFileMappings"));
            // With withImage false the mapping has no Image row, and the tool then records it as
            // DELETED (see deleted.dcm below).
            if (withImage) t.Exec("insert into Image (SOPInstanceUID, ArchiveLocator) values (@p0, @p1)", name, locator);
            return locator;
        }

        string Status(long locator) => (string)t.ScalarOn(".", "Validation", "select Status from BadImages where ArchiveLocator = @p0", locator);

        [Fact]
        public void RecordsMissingWrongSizeChecksumDeletedAndOrphanedFiles()
        {
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\\\\\arch\\\\raid1')");
            long good = Mapped("a\\good.dcm", "good file");
            long size = Mapped("a\\size.dcm", "some bytes", size: 3);
            long crc = Mapped("b\\crc.dcm", "checksummed", crc: 12345);
            long missing = Mapped("b\\missing.dcm", "gone");
            File.Delete(Path.Combine(Raid, "b", "missing.dcm"));
            long deleted = Mapped("b\\deleted.dcm", "no image", size: 1, withImage: false);
            File.WriteAllText(Path.Combine(Raid, "orphan.dcm"), "no mapping");
            // raid2 gets a mapping (ID 6, after the five from Mapped) and an Image row, but no
            // folder is written for it, and the tool is expected to report it as skipped.
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\\\\\arch\\\\raid2')");
            t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName, FileSizeInByte, Checksum) values (2, 'c.dcm', 1, 1)");
            t.Exec("insert into Image (SOPInstanceUID, ArchiveLocator) values ('c', 6)");

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--db", ".", "--filesize", "--checksum");

            Assert.Contains("raid2, skipped.", output);
            // Expected counts: missing.dcm was removed (1 missing); size.dcm stores 3 and
            // deleted.dcm stores 1 as its size (2 wrong size); crc.dcm stores 12345 (1 wrong
            // checksum); orphan.dcm has no mapping (1 orphaned).
            Assert.Contains("1 missing, 2 wrong size, 1 wrong checksum, 0 corrupt, 1 orphaned files", output);
            Assert.Null(t.ScalarOn(".", "Validation", "select Status from BadImages where ArchiveLocator = @p0", good));
            Assert.Equal("MISSING", Status(missing));
            Assert.Equal("WRONG SIZE", Status(size));
            Assert.Equal("CHECKSUM", Status(crc));
            Assert.Equal("DELETED", Status(deleted));
            Assert.Equal("orphan.dcm", t.ScalarOn(".", "Validation", "select FileName from ArchiveOrphaned"));

            // --restore keeps what this run did not check; a second run adds nothing twice; --restart starts afresh
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--restore");
            Assert.Equal(4, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from BadImages")));
            // Writing missing.dcm back with its old content lets the next run restore it, which
            // removes its row and leaves 3.
            File.WriteAllText(Path.Combine(Raid, "b", "missing.dcm"), "gone");
            Assert.Contains("1 restored", t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--filesize", "--checksum", "--restore"));
            Assert.Null(t.ScalarOn(".", "Validation", "select Status from BadImages where ArchiveLocator = @p0", missing));
            Assert.Equal(3, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from BadImages")));
            File.Delete(Path.Combine(Raid, "b", "missing.dcm"));
            // After --restart without --filesize or --checksum, two findings remain and the orphan
            // is found again.
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--restart");
            Assert.Equal(2, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from BadImages")));
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from ArchiveOrphaned")));
        }

        [Fact]
        public void FixCorruptArchiveWorksOnTheFindings()
        {
            t.ExecOn(".", "DicomWebArchive", "insert into JBRaidDir (RaidUNCPath) values ('\\\\\\\\arch\\\\raid1')");
            string file = Path.Combine(Raid, "1.2.3.1.dcm");
            // The mapping stores size 7 and checksum 0 for a real DICOM file, so the size check
            // flags it.
            DicomFiles.Write(file, "Doe^Jane", "P1", "1.2.3", "1.2.3.1");
            t.ExecOn(".", "DicomWebArchive", "insert into JBFileMappings (RaidDirID, FileName, FileSizeInByte, Checksum) values (1, '1.2.3.1.dcm', 7, 0)");
            t.Exec("insert into Patient (PatientName, PatientID) values ('Doe^Jane', 'P1')");
            t.Exec("insert into Study (PatientKey, StudyInstanceUID) values (1, '1.2.3')");
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID) values (1, '1.2.3.1')");
            t.Exec("insert into Image (SeriesKey, StudyKey, PatientKey, SOPInstanceUID, ArchiveLocator) values (1, 1, 1, '1.2.3.1', 1)");
            var rw = new MilaRen.DicomWeb.cmpDWTagRW.DWTagRW();
            rw.Open(file);
            // Five tags are set to empty, and Close(true) saves the file, which changes its length
            // again.
            foreach (var (g, e) in new[] { (0x0008, 0x0050), (0x0008, 0x1030), (0x0008, 0x0090), (0x0010, 0x0030), (0x0010, 0x0040) }) rw.SetFirstTagValue(g, e, "");
            rw.Close(true);
            File.WriteAllText(Path.Combine(Raid, "stray.dcm"), "x");

            t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--filesize", "--dicom", "--compress");
            Assert.Equal("WRONG SIZE", Status(1));
            t.Run("ElvaLor.PACS.Tools.Fixup.FixCorruptArchive", "--fix-checksum", "--delete-orphans");

            // After --fix-checksum, the stored size equals the file's length and the finding is
            // marked Fixed; --delete-orphans removes stray.dcm.
            Assert.Equal(new FileInfo(file).Length, t.ScalarOn(".", "DicomWebArchive", "select FileSizeInByte from JBFileMappings"));
            Assert.Equal(1, t.ScalarOn(".", "Validation", "select Fixed from BadImages"));
            Assert.False(File.Exists(Path.Combine(Raid, "stray.dcm")));
            // A recheck with all checks finds nothing, so the fixes left no new findings.
            Assert.Contains("0 missing, 0 wrong size, 0 wrong checksum, 0 corrupt, 0 orphaned files", t.Run("ElvaLor.PACS.Tools.FixUp.CheckArchive", "--filesize", "--checksum", "--dicom", "--restore"));
        }
    }
}
