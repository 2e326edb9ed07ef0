/*
 * Tests for the FixUp tools CheckVolumeRoot, FindOrphans and SUIDTest. Each test seeds a database
 * through ToolRunner.Exec and writes files under ToolRunner.Dir/unc, runs one tool by name and
 * checks its printed output, the files left on disk and the row counts. The Fill helpers set up
 * one shared scene per tool. Each test gets its own ToolRunner, which is disposed after the test.
 */
using System;
using System.IO;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Jobs on the Windows host stand-ins: CheckVolumeRoot, FindOrphans, SUIDTest.</summary>
    public class WindowsHostJobTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        /// <summary>
        /// Computed once when the class loads. Files get this write time unless asked otherwise, so
        /// only new.exm keeps the current time and is reported as too new.
        /// </summary>
        static readonly DateTime Old = DateTime.Now.AddHours(-2);

        /// <summary>
        /// The method is named File and hides the System.IO.File type inside this class, so the
        /// calls here must name that type in full.
        /// </summary>
        string File(string path, byte[] content, bool old = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            if (old) System.IO.File.SetLastWriteTime(path, Old);
            return path;
        }

        /// <summary>
        /// The first eight bytes hold the file length as a long, in BitConverter's machine byte
        /// order, and the rest stay zero. For example, VolumeFile(64) gives 64 bytes that begin
        /// with the encoding of 64. A length below 8 makes CopyTo throw.
        /// </summary>
        static byte[] VolumeFile(int length)
        {
            var b = new byte[length];
            BitConverter.GetBytes((long)length).CopyTo(b, 0);
            return b;
        }

        /// <summary>
        /// The share \\vs1\vol is read from this folder under unc, which is why the output names
        /// \\vs1\vol\new.exm for a file kept here.
        /// </summary>
        string VolumeRoot => Path.Combine(t.Dir, "unc", "vs1", "vol");

        void FillVolumes()
        {
            t.Exec("insert into StorageVolumes3D (HostName, ShareName, LocalName) values ('vs1', 'vol', 'E:\\\\vol')");
            t.Exec("insert into Series (StudyKey, SeriesInstanceUID, TotalImageCount) values (1, '1.2.1', 5)");
            // These are five rows on volume 1. The file for gone.exm is never written, so it is
            // the missing one, while orphan.exm and new.exm have files but no row.
            t.Exec("insert into Volume (VolumeID, FileName, Insertion) values (1, 'a.exm', @p0), (1, 'gone.exm', @p0), (1, 'corrupt.exm', @p0), (1, 'b.exm', @p0), (1, 'c.exm', @p0)", Old);
            // VolumeKey 2 points at the second Volume row, gone.exm. Removing that volume is
            // expected to clear these rows and bring TotalImageCount from 5 down to 0.
            t.Exec("insert into VolSeries (VolumeKey, StudyKey, SeriesKey, SeriesInstanceUID) values (2, 1, 1, '1.2.1')");
            t.Exec("insert into VolImage (VolumeKey, SOPInstanceKey) values (2, 7)");
            foreach (var name in new[] { "a.exm", "b.exm", "c.exm" }) File(Path.Combine(VolumeRoot, name), VolumeFile(64));
            // The empty file is the one reported as corrupt. Its row survives, so four rows stay
            // on volume 1.
            File(Path.Combine(VolumeRoot, "corrupt.exm"), new byte[0]);
            File(Path.Combine(VolumeRoot, "orphan.exm"), VolumeFile(32));
            File(Path.Combine(VolumeRoot, "new.exm"), VolumeFile(32), old: false);
        }

        [Fact]
        public void CheckVolumeRootMovesOrphansAndRemovesMissingVolumes()
        {
            FillVolumes();
            // a second root that holds no volume file: the run goes on to check it
            t.Exec("insert into StorageVolumes3D (HostName, ShareName, LocalName) values ('vs2', 'vol', 'E:\\\\vol')");
            t.Exec("insert into Volume (VolumeID, FileName, Insertion) values (2, 'lost.exm', @p0)", Old);
            Directory.CreateDirectory(Path.Combine(t.Dir, "unc", "vs2", "vol"));

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.CheckVolumeRoot", "--db", ".", "--verify");

            Assert.Contains("File corrupt.exm is corrupt.", output);
            Assert.Contains("File " + @"\\vs1\vol\new.exm too new, keeping it.", output);
            Assert.Contains("Found 1 missing files.", output);
            // Under --verify the orphan is moved into an orphaned subfolder, while new.exm stays
            // where it is.
            Assert.True(System.IO.File.Exists(Path.Combine(VolumeRoot, "orphaned", "orphan.exm")));
            Assert.True(System.IO.File.Exists(Path.Combine(VolumeRoot, "new.exm")));
            Assert.Equal(0, t.Count("select count(*) from Volume where FileName = 'gone.exm'"));
            Assert.Equal(0, t.Count("select count(*) from VolSeries") + t.Count("select count(*) from VolImage"));
            Assert.Equal(0, t.Count("select TotalImageCount from Series where SeriesKey = 1"));
            Assert.Contains("Done with folder " + @"\\vs2\vol", output);
            Assert.Equal(4, t.Count("select count(*) from Volume where VolumeID = 1"));
        }

        [Fact]
        public void CheckVolumeRootDryRunChangesNothingAndDeleteDeletes()
        {
            FillVolumes();

            // The two orphans are orphan.exm and new.exm. A dry run leaves every file and all five
            // rows as they were.
            Assert.Contains("Found 2 orphaned files that are not registered in database.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckVolumeRoot", "--dryrun"));
            Assert.True(System.IO.File.Exists(Path.Combine(VolumeRoot, "orphan.exm")));
            Assert.Equal(5, t.Count("select count(*) from Volume"));

            // With --delete the orphan is removed outright, and no orphaned folder is created.
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckVolumeRoot", "--delete");
            Assert.False(System.IO.File.Exists(Path.Combine(VolumeRoot, "orphan.exm")));
            Assert.False(Directory.Exists(Path.Combine(VolumeRoot, "orphaned")));
        }

        string StudyFolder => Path.Combine(t.Dir, "unc", "fs1", "images", "Level1", "1", "2", "3", "1.2.3");

        /// <summary>A local volume is read through its local path, another host's through \\fs1\images.</summary>
        void FillImages(string host)
        {
            t.Exec("insert into StorageVolumes (HostName, ShareName, LocalName, Model) values (@p0, 'images', @p1, 'ymds')", host, Path.Combine(t.Dir, "unc", "fs1", "images"));
            // the same instance stored a second time under another suffix: both files are owned
            t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, Suffix, VolumeID) values (1, 1, '1.2.3.1', 'dcm', 1), (2, 2, '1.2.3.1', 'j2k', 1)");
            t.Exec("insert into ImageCompressionLevel (SOPInstanceKey, CompressionLevel) values (1, 1), (2, 2)");
            File(Path.Combine(StudyFolder, "1.2.3.1_dcm"), new byte[10]);
            File(Path.Combine(StudyFolder, "1.2.3.1_j2k"), new byte[10]);
            // The UID is owned by an Image row but the suffix is not, so this file is counted as
            // overwritten.
            File(Path.Combine(StudyFolder, "1.2.3.1_old"), new byte[10]);
            // No Image row has this UID, so this file is counted as unknown.
            File(Path.Combine(StudyFolder, "9.9.9_dcm"), new byte[10]);
        }

        [Theory]
        [InlineData("localhost")]
        [InlineData("fs1")]
        public void FindOrphansListsThenDeletesFilesNoImageOwns(string host)
        {
            FillImages(host);

            string output = t.Run("ElvaLor.PACS.Tools.FixUp.FindOrphans", "--db", ".");
            Assert.Contains("1.2.3.1_old overwritten", output);
            Assert.Contains("9.9.9_dcm unknown", output);
            Assert.Contains("Found 2 orphans (1 unknown, 1 overwritten)", output);
            // Listing alone deletes nothing, so all four files remain.
            Assert.Equal(4, Directory.GetFiles(StudyFolder).Length);

            Assert.Contains("Deleted 2 orphans (1 unknown, 1 overwritten)", t.Run("ElvaLor.PACS.Tools.FixUp.FindOrphans", "--delete-orphans"));
            var left = Array.ConvertAll(Directory.GetFiles(StudyFolder), Path.GetFileName);
            // Directory.GetFiles gives no fixed order, so the names are sorted before the
            // comparison.
            Array.Sort(left);
            Assert.Equal(new[] { "1.2.3.1_dcm", "1.2.3.1_j2k" }, left);
        }

        [Fact]
        public void SuidTestReportsNoDuplicatesForDistinctKeys()
        {
            t.Exec("insert into Patient (PatientID) values ('P1'), ('P2')");
            // A1 appears under two different patients, and one study has a null accession, yet all
            // four studies still count as distinct.
            t.Exec("insert into Study (PatientKey, AccessionNumber) values (1, 'A1'), (1, 'A2'), (2, 'A1'), (2, null)");

            Assert.Contains("No duplicate SUIDs found in 4 studies", t.Run("ElvaLor.PACS.Tools.FixUp.SUIDTest", "--db", "."));
        }
    }
}
