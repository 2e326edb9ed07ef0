/*
 * Runs tools that call the PACS server. Studies seeds one patient with one study, series and image
 * per UID, and later SQL refers to them by keys 1, 2 and so on in insertion order. The server runs
 * only inside a using block around the tool runs. The tests check the tools' output, the requests
 * the server printed and the rows left in DicomWebDB and Validation.
 */
using System;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Jobs that call the PACS server stand-in: CheckDicomTag --delete-mode, DatabaseQuery, PruneArchive, UpdateSUIDs.</summary>
    public class PacsServerJobTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        void Studies(params string[] suids)
        {
            t.Exec("insert into Patient (PatientName, PatientID, Insertion) values ('Doe^Jane', 'P1', '2020-01-01 10:00:00.000')");
            foreach (var suid in suids)
            {
                // Each study gets accession "ACC" plus its UID. Its series UID is the UID plus
                // ".1" and its image UID the UID plus ".1.1", so study 1.2 has series 1.2.1.
                t.Exec("insert into Study (PatientKey, StudyInstanceUID, AccessionNumber, StudyDate, ImageCount) values (1, @p0, @p1, 20240105, 1)", suid, "ACC" + suid);
                t.Exec("insert into Series (StudyKey, SeriesInstanceUID) values ((select max(StudyKey) from Study), @p0)", suid + ".1");
                t.Exec("insert into Image (SeriesKey, StudyKey, SOPInstanceUID) values ((select max(SeriesKey) from Series), (select max(StudyKey) from Study), @p0)", suid + ".1.1");
            }
        }

        [Fact]
        public void CheckDicomTagsDeleteModeDeletesBadStudiesThroughWsStore()
        {
            Studies("1.1", "1.2");
            // A plain run comes first; the test itself creates no CheckStudy table before
            // inserting into it.
            t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag");
            // StudyKey 7 has no study. It still counts among the 2 BAD studies, but its deletion
            // ends as FAILED.
            t.ExecOn(".", "Validation", "insert into CheckStudy (StudyKey, Status) values (1, 'BAD'), (2, 'OK'), (7, 'BAD')");
            using (new PacsServerProcess(t))
            {
                Assert.Contains("Found 2 studies with status 'BAD'.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--delete-mode"));
                // a server before 7.1.1.2 gets the older request shape
                t.Exec("insert into DicomWebConfig (Domain, Name, Value) values ('Common', 'Version', '7.1.11.0')");
                // Study 2 is marked BAD only for the second run, so both runs together leave no
                // study.
                t.ExecOn(".", "Validation", "update CheckStudy set Status = 'BAD' where StudyKey = 2");
                t.Run("ElvaLor.PACS.Tools.FixUp.CheckDicomTag", "--delete-mode");
            }
            Assert.Equal("DELETED", t.ScalarOn(".", "Validation", "select Status from CheckStudy where StudyKey = 2"));
            Assert.Equal("DELETED", t.ScalarOn(".", "Validation", "select Status from CheckStudy where StudyKey = 1"));
            Assert.Equal("FAILED", t.ScalarOn(".", "Validation", "select Status from CheckStudy where StudyKey = 7"));
            Assert.Equal(0, t.Count("select count(*) from Study where StudyKey = 1") + t.Count("select count(*) from Image where StudyKey = 1"));
            Assert.Equal(0, t.Count("select count(*) from Study"));
        }

        [Fact]
        public void DatabaseQueryTimesStudySeriesPriorAndLoginCalls()
        {
            Studies("1.1", "1.2", "1.3");
            string output;
            using (new PacsServerProcess(t))
            {
                // One patient with three studies gives the expected "3.0 studies per patient".
                // This run reports code 0, while the run with the wrong password and no user
                // reports code 1.
                output = t.Run("ElvaLor.PACS.Tools.FixUp.DatabaseQuery", "--num-studies", "3", "--num-iter", "1", "--query-mode", "15", "--user", "test", "--password", "test");
                Assert.Contains("(code 1)", t.Run("ElvaLor.PACS.Tools.FixUp.DatabaseQuery", "--num-studies", "1", "--num-iter", "1", "--query-mode", "9", "--password", "wrong"));
            }
            Assert.Contains("Found 3 studies in database.", output);
            Assert.Contains("Run 1:  GetStudy", output);
            Assert.Contains("Run 1:  GetSeries", output);
            Assert.Contains("3.0 studies per patient", output);
            Assert.Contains("(code 0)", output);
        }

        [Fact]
        public void PruneArchiveDeletesCommittedStudiesThroughTheDataService()
        {
            Studies("1.1", "1.2");
            // State 2 rows for both seeded images, keys 1 and 2; the prune is expected to delete
            // both studies.
            t.Exec("insert into ExStorageCommit (SOPInstanceKey, State) values (1, 2), (2, 2)");
            using (var server = new PacsServerProcess(t))
            {
                string output = t.Run("ElvaLor.PACS.Tools.FixUp.PruneArchive", "--before-patient-insertion-date", "2020-01-01");
                Assert.Contains("Deleted 2 of 2 studies", output);
                // Without --keep-in-trash the request carries trash=0. With it, the printed line
                // must be the bare path, since Printed needs the text to end a line.
                Assert.True(server.Printed("DELETE /ext/data.svc/studies/1.1?trash=0"));

                // A second patient, key 2, with one study and a committed image, to be pruned with
                // --keep-in-trash.
                t.Exec("insert into Patient (PatientID, Insertion) values ('P2', '2020-01-01 10:00:00.000')");
                t.Exec("insert into Study (PatientKey, StudyInstanceUID, ImageCount) values (2, '2.1', 1)");
                t.Exec("insert into Image (StudyKey, SOPInstanceUID) values ((select max(StudyKey) from Study), '2.1.1.1')");
                t.Exec("insert into ExStorageCommit (SOPInstanceKey, State) values ((select max(SOPInstanceKey) from Image), 2)");
                t.Run("ElvaLor.PACS.Tools.FixUp.PruneArchive", "--before-patient-insertion-date", "2020-01-01", "--keep-in-trash");
                Assert.True(server.Printed("DELETE /ext/data.svc/studies/2.1"));
            }
            Assert.Equal(0, t.Count("select count(*) from Study"));
        }

        [Fact]
        public void UpdateSuidsSendsMoveOrEditBatchesToWsQc()
        {
            Studies("1.1", "1.2", "1.3", "1.4");
            // Studies 2 and 3 now share an accession number, which allows study 2 to take study
            // 3's UID.
            t.Exec("update Study set AccessionNumber = 'SAME' where StudyKey in (2, 3)");
            // The first run, with no rows to process yet, initializes the UpdateSUID table that
            // the insert below fills.
            Assert.Contains("Initializing table Validation.dbo.UpdateSUID.", t.Run("ElvaLor.PACS.Tools.FixUp.UpdateSUIDs"));
            // 1: new UID -> Edit; 2: UID of study 3, same accession -> Move; 4: UID of study 1, other accession -> refused
            t.ExecOn(".", "Validation", "insert into UpdateSUID (StudyKey, NewSUID) values (1, '9.9'), (2, '1.3'), (4, '1.1')");
            string output;
            using (new PacsServerProcess(t))
            {
                output = t.Run("ElvaLor.PACS.Tools.FixUp.UpdateSUIDs", "--db", ".", "--max", "10");
            }
            Assert.Contains("Found 3 studies to update.", output);
            // Status 1 for the edit and the move, -3 for the refused change. The QC jobs are
            // checked by their XML: Edit with 9.9, and Move with 1.2.1, study 2's series UID.
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from UpdateSUID where StudyKey = 1")));
            Assert.Equal(1, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from UpdateSUID where StudyKey = 2")));
            Assert.Equal(-3, Convert.ToInt32(t.ScalarOn(".", "Validation", "select Status from UpdateSUID where StudyKey = 4")));
            Assert.Equal(1, t.Count("select count(*) from Job where Type = 'QC' and XML like '%<Action>Edit</Action>%9.9%'"));
            Assert.Equal(1, t.Count("select count(*) from Job where Type = 'QC' and XML like '%<Action>Move</Action>%1.2.1%'"));
        }
    }
}
