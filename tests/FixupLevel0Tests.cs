/*
 * Tests the Level0 fixup tool on four level-0 files and two ImageCompressionLevel rows set up by
 * Fill. The expectations: files of archived images go to an orphaned folder, including 1.2, which
 * has a routing copy; a file with no Image row goes to unknown; the file of an image not yet
 * archived stays. An ImageCompressionLevel row whose image has no level-0 file is only reported,
 * unless --delete is given.
 */
using System;
using System.IO;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>FixupLevel0: level-0 files of archived or routed images and orphaned ImageCompressionLevel rows.</summary>
    public class FixupLevel0Tests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        string Level0 => Path.Combine(t.Dir, "unc", "pacs1", "images", "Level0");

        void Fill()
        {
            // LocalName uses the same UNC form as the RoutingObject FilePath inserted below.
            t.Exec("insert into StorageVolumes (HostName, ShareName, LocalName) values ('pacs1', 'images', '\\\\\\\\pacs1\\\\images')");
            // 1.1 archived; 1.2 archived, not routed yet but its routing copy exists elsewhere; 1.3 not archived; 1.4 has no level-0 file
            t.Exec(@"insert into Image (SeriesKey, StudyKey, SOPInstanceUID, Suffix, VolumeID, ArchiveLocator, MigrationState, RoutingState) values
                (1, 1, '1.1', 'dcm', 1, 11, 2, 1), (1, 1, '1.2', 'dcm', 1, 12, 1, 0), (1, 1, '1.3', 'dcm', 1, null, 0, 1), (1, 1, '1.4', 'dcm', 1, 14, 2, 1)");
            // Keys 3 and 4 are the third and fourth inserted images. Key 4 (1.4) has no level-0
            // file, so it is the one orphaned row, while key 3 (1.3) has a file.
            t.Exec("insert into ImageCompressionLevel (SOPInstanceKey, CompressionLevel) values (3, 0), (4, 0)");
            string routed = Path.Combine(t.Dir, "unc", "pacs1", "images", "Route", "1.2_copy");
            Directory.CreateDirectory(Path.GetDirectoryName(routed));
            File.WriteAllText(routed, "x");
            t.Exec("insert into RoutingObject (SopInstanceKey, FilePath) values (2, '\\\\\\\\pacs1\\\\images\\\\Route\\\\1.2_copy')");
            // "9.9" has no Image row, so its file is the unknown one.
            foreach (var sop in new[] { "1.1", "1.2", "1.3", "9.9" })
            {
                string file = Path.Combine(Level0, sop + "_dcm");
                DicomFiles.Write(file, "Doe^Jane", "P1", "1.2", sop);
                File.SetLastWriteTime(file, DateTime.Now.AddHours(-7));
            }
        }

        [Fact]
        public void MovesArchivedAndRoutedFilesToOrphanedAndUnknownOnesToUnknown()
        {
            Fill();

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.Level0", "--db", ".");

            Assert.Contains("File with SOPInstanceUID 9.9 not in database.", output);
            Assert.Contains("File with SOPInstanceUID 1.3 not yet archived", output);
            Assert.True(File.Exists(Path.Combine(Level0, "orphaned", "1.1_dcm")));
            Assert.True(File.Exists(Path.Combine(Level0, "orphaned", "1.2_dcm")));
            Assert.True(File.Exists(Path.Combine(Level0, "unknown", "9.9_dcm")));
            Assert.True(File.Exists(Path.Combine(Level0, "1.3_dcm")));
            Assert.Contains("Found 1 orphaned image(s) in ImageCompressionLevel table", output);
            // without --delete the orphaned row is only reported
            Assert.Equal(2, t.Count("select count(*) from ImageCompressionLevel"));
        }

        [Fact]
        public void DryRunOnlyCountsAndDeleteDeletes()
        {
            Fill();

            // The dry run counts 4 files, 1 unknown (9.9) and 2 orphaned (1.1 and 1.2). All four
            // files stay in Level0 and both rows stay.
            Assert.Contains("4 files checked, 1 unknown, 2 orphaned", t.Run("ElvaLor.PACS.Tools.FixUp.Level0", "--dryrun"));
            Assert.Equal(4, Directory.GetFiles(Level0).Length);
            Assert.Equal(2, t.Count("select count(*) from ImageCompressionLevel"));

            // With --delete, orphaned files are removed rather than moved, so no orphaned folder
            // appears. Only the row for key 4 is deleted.
            Assert.Contains("Found 1 orphaned image(s) in ImageCompressionLevel table, deleting...", t.Run("ElvaLor.PACS.Tools.FixUp.Level0", "--delete"));
            Assert.False(File.Exists(Path.Combine(Level0, "1.1_dcm")));
            Assert.False(Directory.Exists(Path.Combine(Level0, "orphaned")));
            Assert.Equal(0, t.Count("select count(*) from ImageCompressionLevel where SOPInstanceKey = 4"));
            Assert.Equal(1, t.Count("select count(*) from ImageCompressionLevel where SOPInstanceKey = 3"));
        }
    }
}
