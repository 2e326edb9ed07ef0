/*
 * Opens a SQL Server connection and reads meeting, tag, user, department, share and study-key
 * tables into model objects through extension methods on SqlConnection. ConnectDB hands back an
 * already opened connection, which the caller owns and passes to every reader. ReadMeetings and
 * ReadTags first run the IsPost7_1_14 schema probe and pick a column list from its answer. Each
 * method opens a command and reader and disposes both before returning, so calls can run one after
 * another on the same connection. GetStudyKeys builds on GetStudyKey and sends one query per study
 * UID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Database
{
    /// <summary>
    /// Holds no fields; all state lives in the SqlConnection that callers pass in, and every public
    /// method throws ArgumentNullException when its connection or server argument is null.
    /// </summary>
    public static class ReadHelper
    {
        #region Database Connection
        /// <summary>
        /// Builds the connection from server.ConnectionString and opens it before returning, so
        /// callers can query at once and must dispose it themselves.
        /// </summary>
        public static SqlConnection ConnectDB(ServerInfo server)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            var db = new SqlConnection(server.ConnectionString);
            try
            {
                db.Open();
            }
            catch (Exception)
            {
                Console.WriteLine("Error: Can't connect to server " + server.Server);
                Console.WriteLine(
                    "If you try to connect to multiple servers, make sure administrator password is the same on all servers.");
                // The bare rethrow keeps the original exception type and stack trace after the
                // console messages that name server.Server.
                throw;
            }

            return db;
        }
        #endregion

        #region Database Version
        /// <summary>
        /// Looks up the object id of the Meeting table in sysobjects and returns true only when
        /// syscolumns lists a MeetingGUID column for that id. If no Meeting table exists, the id is
        /// NULL, the exists test finds nothing and the result is false.
        /// </summary>
        public static bool IsPost7_1_14(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            using (var check = new SqlCommand("Declare @MeetingTableID int Set @MeetingTableID = " +
                                              "(select id from sysobjects where (name = N'Meeting')) " +
                                              "if exists (select * from syscolumns where (name = N'MeetingGUID') and (id = @MeetingTableID)) " +
                                              "begin " +
                                              "    select 1 as 'Post 7.1.14' " +
                                              "end " +
                                              "else " +
                                              "begin " +
                                              "    select 0 as 'Post 7.1.14' " +
                                              "end", db))
            {
                check.CommandType = CommandType.Text;
                using (var result = check.ExecuteReader())
                {
                    // The loop returns on its first row. The batch always selects one row, so the
                    // exception below is reached only if the reader yields none.
                    while (result.Read())
                        return result.GetInt32(0) == 1;
                }
            }

            throw new Exception("Unable to determine database version");
        }

        /// <summary>
        /// Returns true when a table named TagOffline appears in sysobjects, and false otherwise;
        /// the column alias in the query has no effect on the result.
        /// </summary>
        public static bool IsPost7_1_14d(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            using (var check = new SqlCommand("if exists (select id from sysobjects where (name = N'TagOffline')) " +
                                              "begin " +
                                              "    select 1 as 'Post 7.1.14e' " +
                                              "end " +
                                              "else " +
                                              "begin " +
                                              "    select 0 as 'Post 7.1.14e' " +
                                              "end", db))
            {
                check.CommandType = CommandType.Text;
                using (var result = check.ExecuteReader())
                {
                    while (result.Read())
                        return result.GetInt32(0) == 1;
                }
            }

            throw new Exception("Unable to determine database version");
        }
        #endregion

        #region DB table reader
        /// <summary>
        /// Reads every UserEntries row as UserID and Login. GetString throws on a NULL Login, so
        /// both columns must be non-null.
        /// </summary>
        public static List<ShortUser> ReadUser(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var users = new List<ShortUser>();
            using (var command = new SqlCommand(
                "select dbo.UserEntries.UserID, dbo.UserEntries.Login " +
                " from dbo.UserEntries", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        users.Add(new ShortUser(result.GetInt32(0),
                                                result.GetString(1)));
                }
            }
            return users;
        }

        /// <summary>
        /// Reads every Department row as its id and name. As with users, a NULL name makes
        /// GetString throw.
        /// </summary>
        public static List<ShortDepartment> ReadDepartments(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var departments = new List<ShortDepartment>();
            using (var command = new SqlCommand(
                "select dbo.Department.DepartmentID, dbo.Department.Department" +
                " from dbo.Department", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        departments.Add(new ShortDepartment(result.GetInt32(0),
                                                            result.GetString(1)));
                }
            }
            return departments;
        }

        public static List<Meeting> ReadMeetings(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var meetings = new List<Meeting>();
            // The schema probe runs and disposes its own reader before this command opens, so the
            // two readers never overlap on the connection.
            bool post7_1_14 = db.IsPost7_1_14();
            using (var command = new SqlCommand(post7_1_14
                ? "select dbo.Meeting.MeetingKey, dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, " +
                  "dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color, dbo.Meeting.MeetingGUID, dbo.Meeting.Timestamp" +
                  " from dbo.Meeting"
                : "select dbo.Meeting.MeetingKey, dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, " +
                  "dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color" +
                  " from dbo.Meeting", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // For older schemas both values stay null. For newer ones columns 8 and 9
                        // are read without IsDBNull checks, so MeetingGUID and Timestamp must be
                        // non-null in every row.
                        Guid? timestampGuid = null;
                        DateTime? timestampTime = null;
                        if (post7_1_14)
                        {
                            timestampGuid = result.GetGuid(8);
                            timestampTime = result.GetDateTime(9);
                        }

                        // Only BaseTagUserID (2), Recurrence (5) and RecurrenceEndDate (6) are
                        // mapped from NULL to null. The other columns must hold values, or the
                        // typed getters throw. The connection is handed to each Meeting.
                        meetings.Add(new Meeting(db,
                                                 result.GetInt32(0),
                                                 result.GetString(1),
                                                 result.IsDBNull(2) ? (int?)null : result.GetInt32(2),
                                                 result.GetDateTime(3),
                                                 result.GetInt32(4),
                                                 result.IsDBNull(5) ? null : result.GetString(5),
                                                 result.IsDBNull(6) ? (DateTime?)null : result.GetDateTime(6),
                                                 result.GetInt32(7),
                                                 timestampGuid,
                                                 timestampTime));
                    }
                }
            }

            return meetings;
        }

        public static List<Tag> ReadTags(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var tags = new List<Tag>();
            // Same probe as ReadMeetings. On a newer schema the query adds TagGUID and Timestamp
            // as columns 4 and 5.
            bool post7_1_14 = db.IsPost7_1_14();
            using (var command = new SqlCommand(post7_1_14
                ? "select dbo.Tag.TagKey, dbo.Tag.TagName, dbo.Tag.UserID, dbo.Tag.MeetingKey, dbo.Tag.TagGUID, dbo.Tag.Timestamp" +
                  " from dbo.Tag"
                : "select dbo.Tag.TagKey, dbo.Tag.TagName, dbo.Tag.UserID, dbo.Tag.MeetingKey" +
                  " from dbo.Tag", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        Guid? timestampGuid = null;
                        DateTime? timestampTime = null;
                        if (post7_1_14)
                        {
                            timestampGuid = result.GetGuid(4);
                            timestampTime = result.GetDateTime(5);
                        }

                        // UserID (2) and MeetingKey (3) may be NULL and become null; TagKey and
                        // TagName must be present.
                        tags.Add(new Tag(db,
                                         result.GetInt32(0),
                                         result.GetString(1),
                                         result.IsDBNull(2) ? (int?)null : result.GetInt32(2),
                                         result.IsDBNull(3) ? (int?)null : result.GetInt32(3),
                                         timestampGuid,
                                         timestampTime));
                    }
                }
            }

            return tags;
        }

        /// <summary>
        /// Runs without a version check, so the TagOffline table must exist; IsPost7_1_14d reports
        /// whether it does. All four columns are read with non-null getters.
        /// </summary>
        public static List<TagOffline> ReadTagsOffline(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var tagsOffline = new List<TagOffline>();
            using (var command = new SqlCommand(
                "select dbo.TagOffline.StudyInstanceUID, dbo.TagOffline.TagKey, dbo.TagOffline.Creator, dbo.TagOffline.CreationDate" +
                " from dbo.TagOffline", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        tagsOffline.Add(new TagOffline(db,
                                                       result.GetString(0),
                                                       result.GetInt32(1),
                                                       result.GetInt32(2),
                                                       result.GetDateTime(3)));
                }
            }
            return tagsOffline;
        }

        /// <summary>
        /// Reads every TagAssignment row with StudyKey, TagKey, Creator and CreationDate, all
        /// expected non-null, and hands the connection to each TagAssignment.
        /// </summary>
        public static List<TagAssignment> ReadTagAssignments(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var tagAssignments = new List<TagAssignment>();
            using (var command = new SqlCommand(
                "select dbo.TagAssignment.StudyKey, dbo.TagAssignment.TagKey, dbo.TagAssignment.Creator, dbo.TagAssignment.CreationDate" +
                " from dbo.TagAssignment", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        tagAssignments.Add(new TagAssignment(db,
                                                             result.GetInt32(0),
                                                             result.GetInt32(1),
                                                             result.GetInt32(2),
                                                             result.GetDateTime(3)));
                }
            }
            return tagAssignments;
        }

        public static List<UserShare> ReadUserShares(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            var shares = new List<UserShare>();
            // Key is bracketed in the query because it is a reserved word in T-SQL.
            using (var command = new SqlCommand(
                "select dbo.UserShare.KeyType, dbo.UserShare.[Key], dbo.UserShare.Type, dbo.UserShare.ID" +
                " from dbo.UserShare", db))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Rows with a NULL ID are skipped entirely. KeyType and Type keep only
                        // their first character, so a value "AB" becomes 'A'; an empty string
                        // would throw IndexOutOfRangeException.
                        if (!result.IsDBNull(3))
                            shares.Add(new UserShare(db,
                                                     result.GetString(0)[0],
                                                     result.GetInt32(1),
                                                     result.GetString(2)[0],
                                                     result.GetInt32(3)));
                    }
                }
            }
            return shares;
        }

        /// <summary>
        /// Maps each StudyKey that has at least one tag assignment to its StudyInstanceUID. NOLOCK
        /// reads without shared locks, so rows from uncommitted transactions can appear.
        /// </summary>
        public static Dictionary<int, string> GetStudyKeyToStudyUIDs(this SqlConnection db)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            using (var command = new SqlCommand(
                "Select S.StudyKey, StudyInstanceUID from TagAssignment ta WITH(NOLOCK) " +
                "join Study S WITH (NOLOCK) on s.StudyKey=ta.StudyKey", db))
            {
                command.CommandType = CommandType.Text;
                using (var result = command.ExecuteReader())
                {
                    var dict = new Dictionary<int, string>();
                    while (result.Read())
                    {
                        // The join yields one row per assignment, so a study tagged three times
                        // arrives three times. The indexer overwrites instead of throwing as Add
                        // would, leaving one entry per StudyKey.
                        dict[result.GetInt32(0)] = result.GetString(1);
                    }
                    return dict;
                }
            }
        }

        /// <summary>
        /// Returns the StudyKey of the first Study row whose StudyInstanceUID equals studyUID,
        /// paired with the UID passed in, or null when no row matches.
        /// </summary>
        public static Tuple<int, string> GetStudyKey(this SqlConnection db, string studyUID)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            if (studyUID == null)
                throw new ArgumentNullException(nameof(studyUID));
             
            using (var command = new SqlCommand(
                "select dbo.Study.StudyKey from dbo.Study where dbo.Study.StudyInstanceUID = @studyUID", db))
            {
                command.CommandType = CommandType.Text;
                // The UID goes in as a VarChar parameter, not concatenated text, so its characters
                // cannot change the query.
                command.Parameters.Add("@studyUID", SqlDbType.VarChar).Value = studyUID;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        return new Tuple<int, string>(result.GetInt32(0), studyUID);
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves each UID with its own GetStudyKey round trip, so cost grows with list length.
        /// </summary>
        public static Dictionary<int, string> GetStudyKeys(this SqlConnection db, List<string> studyUIDs)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));

            if (studyUIDs == null)
                throw new ArgumentNullException(nameof(studyUIDs));

            // Null UIDs and UIDs with no Study row are dropped. Distinct uses Tuple value
            // equality, so repeated UIDs collapse: for ["1.2", "1.2", null, "9.9"] with 1.2 mapped
            // to key 5 and 9.9 unmatched, the result is {5: "1.2"}. Two different UIDs sharing one
            // StudyKey would make ToDictionary throw ArgumentException.
            return studyUIDs.Where(studyUID => studyUID != null)
                              .Select(studyUID => db.GetStudyKey(studyUID))
                              .Where(optional => optional != null)
                              .Distinct()
                              .ToDictionary(r => r.Item1, r => r.Item2);
        }
        #endregion
    }
}
