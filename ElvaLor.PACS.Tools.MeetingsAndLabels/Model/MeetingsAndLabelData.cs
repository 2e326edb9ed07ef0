/*
 * Reads a full snapshot of users, departments, meetings, tags, tag assignments, offline tag
 * assignments, user shares and the study key to UID map from one open connection, and bundles it
 * into one object. LoadFrom calls each ReadHelper extension method as a plain static call, one
 * after another, and each read opens and closes its own command and reader before the next starts.
 * The connection must already be open, as ConnectDB returns it. The two schema flags are kept on
 * the result, so later code can tell which data the source database supports.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class MeetingsAndLabelData
  {
    /// <summary>
    /// Runs every read in a fixed sequence on one connection, logging elapsed time after each step.
    /// The schema checks run first because the offline-tag read depends on them.
    /// </summary>
    public static MeetingsAndLabelData LoadFrom(SqlConnection db, string server)
    {
      // The stopwatch is never reset, so each log line shows the total time since the start, not
      // the time taken by that step.
      System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
      sw.Start();

      // ReadMeetings and ReadTags run this probe again on their own, so this result is only logged
      // and stored, not passed to them.
      bool isPost7_1_14 = ReadHelper.IsPost7_1_14(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {isPost7_1_14} for IsPost7_1_14 from {server}.");
      bool isPost7_1_14d = ReadHelper.IsPost7_1_14d(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {isPost7_1_14d} for IsPost7_1_14d from {server}.");
      List<ShortUser> users = ReadHelper.ReadUser(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {users.Count} users from {server}.");
      List<ShortDepartment> departments = ReadHelper.ReadDepartments(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {departments.Count} departments from {server}.");
      List<Meeting> meetings = ReadHelper.ReadMeetings(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {meetings.Count} meetings from {server}.");
      List<Tag> tags = ReadHelper.ReadTags(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {tags.Count} tags from {server}.");
      List<TagAssignment> tagAssignments = ReadHelper.ReadTagAssignments(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {tagAssignments.Count} tag assignments from {server}.");
      // Without the newer schema the StudyTagsOffline query is skipped and an empty list is used,
      // so callers never get null.
      List<TagOffline> offlineTagAssignments = isPost7_1_14d ?
        ReadHelper.ReadTagsOffline(db) : new List<TagOffline>();
      Console.WriteLine($"[{sw.Elapsed}] Read {offlineTagAssignments.Count} offline tag assignments from {server}.");
      List<UserShare> userShares = ReadHelper.ReadUserShares(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {userShares.Count} user shares from {server}.");
      // Keys come from the join with TagAssignment, so only studies with at least one assignment
      // appear. The logged count is distinct studies, not assignments.
      Dictionary<int, string> studyKeysToUIDs = ReadHelper.GetStudyKeyToStudyUIDs(db);
      Console.WriteLine($"[{sw.Elapsed}] Read {studyKeysToUIDs.Count} studies from {server}.");

      sw.Stop();

      Console.WriteLine($"Total time to read from database: {sw.Elapsed}");

      // Local only for "." or "localhost" in any letter case. A machine name or IP address gives
      // false. A null server throws NullReferenceException here, after every read has already run.
      return new MeetingsAndLabelData(server == "." || server.ToLower() == "localhost",
        isPost7_1_14, isPost7_1_14d, users, departments, meetings, tags,
        tagAssignments, offlineTagAssignments, userShares, studyKeysToUIDs);
    }

    /// <summary>
    /// Stores the passed lists and dictionary without copying them.
    /// </summary>
    public MeetingsAndLabelData(bool localSystem, bool isPost7_1_14, bool isPost7_1_14d,
      List<ShortUser> users, List<ShortDepartment> departments,
      List<Meeting> meetings, List<Tag> tags, List<TagAssignment> tagAssignments,
      List<TagOffline> offlineTagAssignments, List<UserShare> userShares,
      Dictionary<int, string> studyKeysToUIDs)
    {
      LocalSystem = localSystem;
      IsPost7_1_14 = isPost7_1_14;
      IsPost7_1_14d = isPost7_1_14d;
      Users = users;
      Departments = departments;
      Meetings = meetings;
      Tags = tags;
      TagAssignments = tagAssignments;
      OfflineTagAssignments = offlineTagAssignments;
      UserShares = userShares;
      StudyKeysToUIDs = studyKeysToUIDs;
    }

    public bool LocalSystem { get; set; }
    public bool IsPost7_1_14 { get; set; }
    public bool IsPost7_1_14d { get; set; }
    public List<ShortUser> Users { get; set; }
    public List<ShortDepartment> Departments { get; set; }
    public List<Meeting> Meetings { get; set; }
    public List<Tag> Tags { get; set; }
    public List<TagAssignment> TagAssignments { get; set; }
    public List<TagOffline> OfflineTagAssignments { get; set; }
    /// <summary>
    /// These two can be replaced only through the constructor, but the list and dictionary
    /// themselves stay mutable.
    /// </summary>
    public List<UserShare> UserShares { get; private set; }
    public Dictionary<int, string> StudyKeysToUIDs { get; private set; }
  }
}
