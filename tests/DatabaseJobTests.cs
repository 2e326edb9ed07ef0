using System;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Jobs that need only the databases: 016 Prefetch, 017 PruneArchive --dryrun, 019 UpdateFiles, 012 FixAuditTrails, 001 AutoRouting.</summary>
    public class DatabaseJobTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        [Fact]
        public void PrefetchQueuesOneJobPerStudyInRangeUpToTheMaximum()
        {
            t.Exec("insert into Patient (PatientName, PatientID, PatientBirthDate, PatientSex) values ('Doe^Jane', 'P1', '1965-03-02', 'F')");
            foreach (int date in new[] { 20240101, 20240105, 20240110, 20240301 })
                t.Exec("insert into Study (PatientKey, StudyInstanceUID, StudyDate) values (1, @p0, @p1)", "1.2." + date, date);

            string output = t.Run("016", "--db", ".", "--start-date", "20240101", "--stop-date", "20240131", "--max-num-series", "2");

            Assert.Contains("Inserting prefetch jobs for 2 studies.", output);
            Assert.Equal(2, t.Count("select count(*) from Job where Type = 'PF' and Status = 'N'"));
            Assert.Equal(2, t.Count("select count(*) from PrefetchJob P join Job J on P.JobID = J.JobID where P.PatientBirthDate = '19650302' and P.StudyKey in (1, 2, 3)"));
        }
    }
}
