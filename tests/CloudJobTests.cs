/*
 * Tests the cloud jobs Migrate and CheckCloud against a PACS server process whose cloud storage is
 * a local folder. Objects land under Cloud/bucket/share path, so the tests can read and write them
 * directly. Migrate copies a study's images and volumes from local shares to cloud volumes,
 * repoints the rows and queues deletion of the local copies. CloudStudy seeds images whose file
 * suffix carries a hash prefix. CheckCloud then checks them either by accession number or through
 * a queue table in Validation.dbo.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Cloud jobs against the storage stand-in in the PACS server: Migrate and CheckCloud.</summary>
    public class CloudJobTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        string Cloud => Path.Combine(t.Dir, "cloud");

        /// <summary>
        /// Every call starts a new server. Callers wrap it in using, so the server runs only while
        /// the tool talks to it.
        /// </summary>
        PacsServerProcess Server() => new PacsServerProcess(t, "--Cloud:Folder=" + Cloud);

        [Fact]
        public void MigrateUploadsAStudysFilesAndRepointsTheRows()
        {
            // Volume 1 is the local share and volume 2 is the cloud target. The same pairing is
            // used for the 3D volumes on the next line.
            t.Exec("insert into StorageVolumes (HostName, ShareName) values ('pacs1', 'images'), ('[gs]', 'bucket1/images')");
            t.Exec("insert into StorageVolumes3D (HostName, ShareName) values ('pacs1', 'vol'), ('[gs]', 'bucket1/volumes')");
            // The study starts with Flags 8. The test expects 15 after the migration.
            t.Exec("insert into Study (StudyInstanceUID, Flags) values ('1.2.3', 8)");
            t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, FileSizeKB, ImageNumber) values (1, 1, '1.2.3.1', '2024\\1', 'dcm', 1, 1, 1), (1, 1, '1.2.3.2', '2024\\1', 'dcm', 1, 1, 2)");
            t.Exec("insert into Volume (VolumeID, FileName, Format) values (1, 'v1.exm', 1)");
            t.Exec("insert into VolSeries (VolumeKey, StudyKey, SeriesKey) values (1, 1, 1)");
            // Local images lie in Level1 under the FilePath 2024\1, named SOP UID plus "_" plus
            // suffix.
            string images = Path.Combine(t.Dir, "unc", "pacs1", "images", "Level1", "2024", "1");
            Directory.CreateDirectory(images);
            File.WriteAllText(Path.Combine(images, "1.2.3.1_dcm"), "first image");
            File.WriteAllText(Path.Combine(images, "1.2.3.2_dcm"), "second image");
            Directory.CreateDirectory(Path.Combine(t.Dir, "unc", "pacs1", "vol"));
            File.WriteAllText(Path.Combine(t.Dir, "unc", "pacs1", "vol", "v1.exm"), "volume");

            string output;
            using (Server())
            {
                output = t.Run("ElvaLor.PACS.Tools.FixUp.Migrate", "--suid", "1.2.3", "--db", ".");
            }

            Assert.Contains("Copied 2 images to gs://bucket1/images", output);
            Assert.Contains("Copied 1 volumes to gs://bucket1/volumes", output);
            // The cloud copy keeps the same Level1/FilePath/name layout under the bucket folder.
            Assert.Equal("second image", File.ReadAllText(Path.Combine(Cloud, "bucket1", "images", "Level1", "2024", "1", "1.2.3.2_dcm")));
            Assert.Equal("volume", File.ReadAllText(Path.Combine(Cloud, "bucket1", "volumes", "v1.exm")));
            // Both images now point at cloud volume 2 and carry MigrationState 10.
            Assert.Equal(2, t.Count("select count(*) from Image where VolumeID = 2 and MigrationState = 10"));
            Assert.Equal(1, t.Count("select count(*) from Volume where VolumeID = 2"));
            // Three delete jobs are expected, one for each local source file: two images and one
            // volume file. Each starts with three retries.
            Assert.Equal(3, t.Count("select count(*) from ImageDeleteJob where RetriesLeft = 3"));
            // Delete jobs name the local file by its UNC path on the original host and share.
            Assert.Equal(1, t.Count("select count(*) from ImageDeleteJob where Path = '\\\\pacs1\\images\\Level1\\2024\\1\\1.2.3.1_dcm'"));
            Assert.Equal(15, t.Count("select Flags from Study"));
            Assert.Equal(10, t.Count("select MigrationState from Study"));
        }

        /// <summary>
        /// Lowercase hex of the MD5 digest of the ASCII bytes of the text.
        /// </summary>
        static string Md5(string text) => Convert.ToHexString(MD5.HashData(System.Text.Encoding.ASCII.GetBytes(text))).ToLowerInvariant();

        /// <summary>A study with two migrated images, one object intact and one damaged.</summary>
        void CloudStudy()
        {
            t.Exec("insert into StorageVolumes (HostName, ShareName) values ('[gs]', 'bucket1/images')");
            t.Exec("insert into Study (StudyInstanceUID, AccessionNumber) values ('1.2.3', 'ACC1'), ('1.2.4', 'ACC2')");
            t.Exec("insert into Series (StudyKey) values (1), (2)");
            string folder = Path.Combine(Cloud, "bucket1", "images", "Level1", "2024");
            Directory.CreateDirectory(folder);
            foreach (var (study, sop, content, stored) in new[] { (1, "1.2.3.1", "good", "good"), (1, "1.2.3.2", "fine", "damaged"), (2, "1.2.4.1", "ok", "ok") })
            {
                // The suffix is the first 8 hex digits of the MD5 plus ".dcm". The cloud object is
                // then named sop_suffix in the 2024 folder.
                string suffix = Md5(content).Substring(0, 8) + ".dcm";
                // SeriesKey and StudyKey are both the study key, which works because the two
                // series were inserted in the same order as the studies.
                t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID, FilePath, Suffix, VolumeID, FileSizeKB, DataSource) values (@p0, @p0, @p1, '2024', @p2, 1, 1, 'MOD')", study, sop, suffix);
                File.WriteAllText(Path.Combine(folder, sop + "_" + suffix), stored);
            }
        }

        [Fact]
        public void CheckCloudReportsAnAccessionNumbersFiles()
        {
            CloudStudy();
            string output;
            using (Server())
            {
                // Both accession numbers are checked in separate runs while the same server is up,
                // and their outputs are joined for the assertions.
                output = t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud", "--accession-number", "ACC1") + t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud", "--accession-number", "ACC2");
            }
            // The damaged object is named in the output by its SOP UID followed by the suffix
            // separator.
            Assert.Contains("1.2.3.2_", output);
            Assert.Contains("has incorrect hash.", output);
            Assert.Contains("Accession Number ACC1 is not OK.", output);
            Assert.Contains("Accession Number ACC2 is OK.", output);
        }

        [Fact]
        public void CheckCloudWorksThroughAQueueTable()
        {
            CloudStudy();
            // Without --accession-number or --table, the tool prints only the usage line.
            Assert.Equal("Give --accession-number or --table.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud").Trim());
            // A queue table outside Validation.dbo is rejected before anything else happens.
            Assert.Contains("Illegal table name, must start with Validation.dbo.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud", "--table", "DicomWebDB.dbo.Queue"));
            // When a valid queue table does not exist yet, the tool creates it empty and stops.
            Assert.Contains("Created empty table Validation.dbo.CloudQueue", t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud", "--table", "Validation.dbo.CloudQueue"));
            // Study 3 does not exist, so the queue mixes a damaged study, an intact study and a
            // missing one.
            t.ExecOn(".", "Validation", "insert into CloudQueue (StudyKey) values (1), (2), (3)");
            using (Server())
            {
                Assert.Contains("Checked 3 studies, done.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckCloud", "--table", "Validation.dbo.CloudQueue"));
            }
            // Study 1, with its damaged object, ends with status 2. Study 2 ends with 1, and the
            // missing study 3 with -1.
            Assert.Equal(2, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from CloudQueue where StudyKey = 1")));
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from CloudQueue where StudyKey = 2")));
            Assert.Equal(-1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from CloudQueue where StudyKey = 3")));
            // The failure table lists study 1 with Found = 1. The object was present, but its hash
            // was wrong.
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select count(*) from CloudQueueFailed where StudyKey = 1 and Found = 1")));
        }
    }
}
