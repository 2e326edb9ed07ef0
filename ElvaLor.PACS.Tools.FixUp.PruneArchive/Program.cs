/*
 * Deletes, through a local HTTP service, every archived study whose images all have storage-commit
 * state 2 and whose patient was inserted on or before a given day. Main applies its parameters
 * through the tool's setters and then calls run, which reads the fields those setters filled. So
 * the setters must come first. run validates the date and lists matching studies from the database
 * connection held by the base tool. It then either reports totals (dry run) or sends one DELETE
 * per study.
 */
using System;
using System.Net.Http;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.FixUp.PruneArchive{
  class Program {

    /// <summary>
    /// Any exception from construction, the setters or run is printed to the console rather than
    /// propagated. Per-study HTTP failures are handled inside run and never reach this catch.
    /// </summary>
    static void Main(string beforePatientInsertionDate, string db = ".", bool dryrun = false, bool keepInTrash = false) {
      try {
        PruneCommitedStudiesFromArchive tool = new PruneCommitedStudiesFromArchive(db);
        tool.dryRun(dryrun);
        tool.pruneBeforePatientInsertionDate(beforePatientInsertionDate);
        tool.keepInTrash(keepInTrash);
        tool.run();
      } catch (Exception ex) {
        Console.WriteLine("Error during execution of tool. Exception was:");
        Console.WriteLine(ex.ToString());
      }
    }
  }

  class PruneCommitedStudiesFromArchive: ElvaLor.PACS.Tools.FixUp.Commons.BaseTool {
    private HttpClient mHttpClient;
    /// <summary>
    /// Defaults to true, so a tool whose dryRun setter is never called only reports and deletes
    /// nothing.
    /// </summary>
    private bool mDryrun = true;
    private string mBeforeDate;
    private bool mKeepImagesInTrashFolder;

    public PruneCommitedStudiesFromArchive(string databaseServer) : base(databaseServer) {
      mHttpClient = new System.Net.Http.HttpClient();
      mHttpClient.BaseAddress = new System.Uri ("http://localhost:8180/");
    }

    public void dryRun(bool flag) {
      mDryrun = flag;
    }
    public void pruneBeforePatientInsertionDate(string date) {
      mBeforeDate = date;
    }
    public void keepInTrash(bool flag) {
      mKeepImagesInTrashFolder = flag;
    }

    public void run() {
      // validate date ...
      CultureInfo cultureInfo = new CultureInfo("en-US");
      DateTime beforeDate;
      // The format is exact, so a one-digit month or day without a leading zero is rejected and
      // nothing is queried.
      if (DateTime.TryParseExact(mBeforeDate, "yyyy-MM-dd", cultureInfo, DateTimeStyles.None, out beforeDate) == false) {
        WriteLine("Invalid date (format), please specify as yyyy-mm-dd ...");
        return;
      }

      // The count in HAVING counts joined image rows whose commit state is 2. A study is kept only
      // when that count equals Study.ImageCount. For example, 9 committed images out of 10 gives 9
      // ≠ 10, so the study is skipped. CommandTimeout 0 places no time limit on the query.
      SqlCommand listCommand = new SqlCommand( @"select s.StudyInstanceUID, COUNT(s.StudyInstanceUID), s.ImageCount, p.Insertion from Image i 
                                                 join Study s on i.StudyKey = s.StudyKey
                                                 join ExStorageCommit c on c.SOPInstanceKey = i.SOPInstanceKey
                                                 join Patient p on p.PatientKey = s.PatientKey
                                                 where c.State = 2 and p.Insertion <= @BeforeDate
                                                 group by s.StudyInstanceUID, s.ImageCount, p.Insertion
                                                 having COUNT(s.StudyInstanceUID) = s.ImageCount
                                                 order by p.Insertion asc", mDB) {
        CommandType = CommandType.Text,
        CommandTimeout = 0
      };
      // Appending 23:59:59 makes the cutoff include the whole given day.
      listCommand.Parameters.Add(new SqlParameter( "@BeforeDate", Convert.ToDateTime(mBeforeDate + " 23:59:59") ));
      List<Study> studies = new List<Study>();
      int studyCount = 0;
      long imageCount = 0;
      using (SqlDataReader reader = listCommand.ExecuteReader()) {
        while (reader.Read()) {
          Study study;
          study.studyInstanceUID = reader.GetString(0);
          // Column 1 is the committed-image count, which the HAVING clause forces to equal column
          // 2. Column 2 itself is never read.
          study.imageCount = reader.GetInt32(1);
          study.patientInsertionDate = reader.GetDateTime(3);
          studies.Add(study);
          ++studyCount;
          imageCount = imageCount + study.imageCount;
        }
      }

      if (mDryrun == true) {
        WriteLine(String.Format("{0} studies with a total of {1} images would be deleted!", studyCount, imageCount));
        return;
      }

      int i;
      int deletedCount = 0;
      for (i = 0; i < studies.Count; i++) {
        Study study = studies[i];
        string studyResourceUri = study.studyInstanceUID;
        // For example, a UID of 1.2.3 yields the path /ext/data.svc/studies/1.2.3?trash=0. With
        // the trash flag set, the query string is left off.
        if (mKeepImagesInTrashFolder == false)
          studyResourceUri += "?trash=0";
        
        string url = String.Format ("/ext/data.svc/studies/{0}", studyResourceUri);
        try{
          // Blocks on each delete in turn; a non-success status or a transport failure throws
          // HttpRequestException, unwrapped, which is caught below so one failure does not stop
          // the loop.
          mHttpClient.DeleteAsync(url).GetAwaiter().GetResult().EnsureSuccessStatusCode();
          ++deletedCount;
          WriteLine(String.Format("Deleted study {0} ...", study.studyInstanceUID));
        } catch (HttpRequestException ex) {
          // this might happen, for instance, if the study was deleted in the meantime
          WriteLine(String.Format("Failed to delete study {0} with error: {1}", study.studyInstanceUID, ex.Message) );
        }
      }
      // The gap between deletedCount and studyCount is the number of studies whose delete request
      // failed.
      WriteLine(String.Format("Deleted {0} of {1} studies\n Done.", deletedCount, studyCount));
    }
  } // PruneCommitedStudiesFromArchive


  /// <summary>
  /// Each field is assigned one by one in run before the value is added to the list. All three must
  /// be set there, because the local struct is otherwise not definitely assigned.
  /// </summary>
  struct Study {
    public string studyInstanceUID;
    public int imageCount;
    public DateTime patientInsertionDate;
  }
}
