using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Database
{
  /// <summary>
  /// Reads each table the migration tool works on, one query per table. Every method runs a single
  /// unparameterised SELECT on the given connection, which must already be open, and returns rows
  /// in whatever order the server gives them. Readers are not disposed here, so each must be
  /// finished before the next command runs on the same connection.
  /// </summary>
  static class ReadHelper
  {
    #region IsPost7_1_14

    private readonly static string SqlStatementIsPost7_1_14 =
      @"
      SELECT fu.number
      FROM sys.foreign_keys fk 
      JOIN sys.foreign_key_columns fu 
      ON fu.parent_column_id = fk.key_index_id 
      WHERE
          fk.name = 'FK_Drawings_Users' AND 
          fk.parent_object_id = (select object_id from sys.tables where name = 'Drawings')
      ";

    /// <summary>
    /// True only when the first row's fu.number equals 2. No matching foreign key, or any other
    /// value, gives false, because columnID starts at 0.
    /// </summary>
    public static bool IsPost7_1_14(SqlConnection db)
    {
      int columnID = 0;
      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementIsPost7_1_14;
        SqlDataReader rdr = cmd.ExecuteReader();
        // Only the first row counts; the break leaves later rows unread.
        while (rdr.Read())
        {
          columnID = DBUtils.GetAsInt(rdr, 0);
          break;
        }
      }

      return 2 == columnID;
    }
    #endregion

    #region IsPost7_1_14d

    private readonly static string SqlStatementIsPost7_1_14d =
      @"
      SELECT fu.number
      FROM sys.foreign_keys fk 
      JOIN sys.foreign_key_columns fu 
      ON fu.parent_column_id = fk.key_index_id 
      WHERE
          fk.name = 'FK_RecentUses_Users' AND 
          fk.parent_object_id = (select object_id from sys.tables where name = 'RecentUses')
      ";

    /// <summary>
    /// Same test as IsPost7_1_14 but on FK_RecentUses_Users in RecentUses. LoadFrom uses this
    /// result to decide whether StudyTagsOffline is queried at all.
    /// </summary>
    public static bool IsPost7_1_14d(SqlConnection db)
    {
      int columnID = 0;
      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementIsPost7_1_14d;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          columnID = DBUtils.GetAsInt(rdr, 0);
          break;
        }
      }

      return 2 == columnID;
    }
    #endregion

    #region ReadUser

    private readonly static string SqlStatementReadUser =
      @"
      SELECT 
          UserID,        
          Login
	    FROM Users      
      ";

    /// <summary>
    /// A null Login in any row makes the ShortUser constructor throw, and that aborts the whole
    /// read.
    /// </summary>
    public static List<ShortUser> ReadUser(SqlConnection db)
    {
      List<ShortUser> users = new List<ShortUser>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadUser;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int userId = DBUtils.GetAsInt(rdr, 0);
          string login = DBUtils.GetAsString(rdr, 1);

          users.Add(new ShortUser(userId, login));
        }
      }

      return users;
    }
    #endregion

    #region ReadDepartments

    private readonly static string SqlStatementReadDepartments =
      @"
      SELECT 
          DepartmentID,
          Department          
	    FROM Departments  
      ";

    /// <summary>
    /// A null Department name throws in the ShortDepartment constructor and aborts the read.
    /// </summary>
    public static List<ShortDepartment> ReadDepartments(SqlConnection db)
    {
      List<ShortDepartment> departments = new List<ShortDepartment>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadDepartments;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int departmentId = DBUtils.GetAsInt(rdr, 0);
          string department = DBUtils.GetAsString(rdr, 1);

          departments.Add(new ShortDepartment(departmentId, department));
        }
      }

      return departments;
    }
    #endregion

    #region ReadMeetings

    private readonly static string SqlStatementReadMeetings =
      @"
      SELECT 
          MeetingKey, 
          BaseTagName,
          BaseTagUserID,
          StartDate, 
          Duration, 
          Recurrence, 
          ReccurenceEndDate, 
          Color,
          [GUID],
          [Timestamp]
	    FROM Meetings  
      ";

    public static List<Meeting> ReadMeetings(SqlConnection db)
    {
      List<Meeting> meetings = new List<Meeting>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadMeetings;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int meetingKey = DBUtils.GetAsInt(rdr, 0);
          // Semicolons become commas, so "a;b" is stored as "a,b". A null name passes through the
          // ?. and then throws in the Meeting constructor.
          string baseTagName = DBUtils.GetAsString(rdr, 1)?.Replace(";", ",");
          int? baseTagUserID = DBUtils.GetAsNullableOfInt(rdr, 2);
          // StartDate and Duration are read as non-nullable, so these columns must always hold a
          // value.
          DateTime startDate = DBUtils.GetAsDateTime(rdr, 3);
          int duration = DBUtils.GetAsInt(rdr, 4);
          string recurrence = DBUtils.GetAsString(rdr, 5);
          DateTime? reccurenceEndDate = DBUtils.GetAsNullableOfDateTime(rdr, 6);
          int color = DBUtils.GetAsInt(rdr, 7);
          Guid? guid = DBUtils.GetAsNullableOfGuid(rdr, 8);
          DateTime? timestamp = DBUtils.GetAsNullableOfDateTime(rdr, 9);

          meetings.Add(new Meeting(db, meetingKey, baseTagName, baseTagUserID,
            startDate, duration, recurrence, reccurenceEndDate,
            color, guid, timestamp));
        }
      }

      return meetings;
    }
    #endregion

    #region ReadTags

    private readonly static string SqlStatementReadTags =
      @"
      SELECT 
          TagKey,
          TagName,
          UserID,
          MeetingKey, 
          [GUID],
          [Timestamp]
	    FROM Tags  
      ";

    public static List<Tag> ReadTags(SqlConnection db)
    {
      List<Tag> tags = new List<Tag>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadTags;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int key = DBUtils.GetAsInt(rdr, 0);
          // Same semicolon-to-comma rule as the meeting base tag name. A null name throws in the
          // Tag constructor.
          string tagName = DBUtils.GetAsString(rdr, 1)?.Replace(";", ",");
          int? userID = DBUtils.GetAsNullableOfInt(rdr, 2);
          int? meetingKey = DBUtils.GetAsNullableOfInt(rdr, 3);
          Guid? guid = DBUtils.GetAsNullableOfGuid(rdr, 4);
          DateTime? timestamp = DBUtils.GetAsNullableOfDateTime(rdr, 5);

          tags.Add(new Tag(db, key, tagName, userID,
            meetingKey, guid, timestamp));
        }
      }

      return tags;
    }
    #endregion

    #region ReadStudyTags

    private readonly static string SqlStatementReadStudyTags =
      @"
      SELECT 
          StudyKey, 
          TagKey, 
          Creator,
          CreationDate
	    FROM StudyTags  
      ";

    public static List<TagAssignment> ReadTagAssignments(SqlConnection db)
    {
      List<TagAssignment> tagAssignments = new List<TagAssignment>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadStudyTags;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int studyKey = DBUtils.GetAsInt(rdr, 0);
          int tagKey = DBUtils.GetAsInt(rdr, 1);
          int creator = DBUtils.GetAsInt(rdr, 2);
          // Read as nullable, but .Value below throws InvalidOperationException when a row has a
          // NULL CreationDate.
          DateTime? creationDate = DBUtils.GetAsNullableOfDateTime(rdr, 3);

          tagAssignments.Add(new TagAssignment(db, studyKey, tagKey, creator, creationDate.Value));
        }
      }

      return tagAssignments;
    }
    #endregion

    #region ReadStudyTags

    private readonly static string SqlStatementReadStudyTagsOffline =
      @"
      SELECT 
          StudyInstanceUID, 
          TagKey, 
          Creator,
          CreationDate
	    FROM StudyTagsOffline  
      ";

    /// <summary>
    /// Callers should only invoke this when IsPost7_1_14d is true; LoadFrom follows that rule.
    /// </summary>
    public static List<TagOffline> ReadTagsOffline(SqlConnection db)
    {
      List<TagOffline> tagsOffline = new List<TagOffline>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadStudyTagsOffline;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          string studyInstanceUID = DBUtils.GetAsString(rdr, 0);
          int tagKey = DBUtils.GetAsInt(rdr, 1);
          int creator = DBUtils.GetAsInt(rdr, 2);
          DateTime creationDate = DBUtils.GetAsDateTime(rdr, 3);

          tagsOffline.Add(new TagOffline(db, studyInstanceUID, tagKey, creator, creationDate));
        }
      }

      return tagsOffline;
    }
    #endregion

    #region ReadUserShares

    private readonly static string SqlStatementReadUserShares =
      @"
      SELECT 
          KeyType, 
          [Key], 
          [Type],
          ID
	    FROM UserShares  
      ";

    public static List<UserShare> ReadUserShares(SqlConnection db)
    {
      List<UserShare> userShares = new List<UserShare>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadUserShares;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          // Only the first character of each code column is kept, so "AB" becomes 'A'. An empty
          // string throws IndexOutOfRangeException.
          char keyType = DBUtils.GetAsString(rdr, 0)[0];
          int key = DBUtils.GetAsInt(rdr, 1);
          char type = DBUtils.GetAsString(rdr, 2)[0];
          int id = DBUtils.GetAsInt(rdr, 3);
       
          userShares.Add(new UserShare(db, keyType, key, type, id));
        }
      }

      return userShares;
    }
    #endregion

    #region GetStudyKeyToStudyUIDs

    private readonly static string SqlStatementReadStudies =
      @"
      SELECT 
          StudyKey, 
          StudyInstanceUID
	    FROM DicomStudies  
      ";

    /// <summary>
    /// When StudyKey repeats, the last row read wins instead of an exception being thrown.
    /// </summary>
    public static Dictionary<int, string> GetStudyKeyToStudyUIDs(SqlConnection db)
    {
      Dictionary<int, string> result = new Dictionary<int, string>();

      using (SqlCommand cmd = db.CreateCommand())
      {
        cmd.CommandText = SqlStatementReadStudies;
        SqlDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          int studyKey = DBUtils.GetAsInt(rdr, 0);
          string studyUID = DBUtils.GetAsString(rdr, 1);
          result[studyKey] = studyUID;
        }
      }

      return result;
    }
    #endregion
  }
}
