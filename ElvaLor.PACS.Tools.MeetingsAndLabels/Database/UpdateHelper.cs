/*
 * Writes changed meeting, tag, tag assignment and offline tag rows back to SQL Server. Meetings
 * and tags are located by their GUID rather than their integer key, and nullable model fields are
 * sent as DBNull. The collection overloads print a count and, unless dryrun is set, update each
 * item at once through ToList().ForEach. The creator updates take no connection argument and run
 * on each object's OriginDatabase, so that connection has to be open.
 */
namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Database
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

	public static class UpdateHelper
	{
		/// <summary>
		/// Finds the row by MeetingGUID, so both Guid and Timestamp must have values; reading
		/// .Value on an empty nullable throws InvalidOperationException before the command runs.
		/// MeetingKey itself is never written.
		/// </summary>
		public static void UpdateIn(this Meeting meeting, SqlConnection db)
		{
			if(meeting == null)
				throw new ArgumentNullException("meeting");
			if(db == null)
				throw new ArgumentNullException("db");
			
			using(var update = new SqlCommand(
@"update dbo.Meeting
set dbo.Meeting.BaseTagName = @BaseTagName,
    dbo.Meeting.BaseTagUserID = @BaseTagUserID,
    dbo.Meeting.StartDate = @StartDate,
    dbo.Meeting.Duration = @Duration,
    dbo.Meeting.Recurrence = @Recurrence,
    dbo.Meeting.RecurrenceEndDate = @RecurrenceEndDate,
    dbo.Meeting.Color = @Color,
    dbo.Meeting.[Timestamp] = @Timestamp
where dbo.Meeting.MeetingGUID = @MeetingGUID
", db))
			{
				update.CommandType = CommandType.Text;
				update.Parameters.Add("@BaseTagName", SqlDbType.VarChar).Value = meeting.BaseTagName;
				update.Parameters.Add("@BaseTagUserID", SqlDbType.Int).Value = meeting.BaseTagUserID.HasValue ? (object)meeting.BaseTagUserID.Value : DBNull.Value;
				update.Parameters.Add("@StartDate", SqlDbType.DateTime2).Value = meeting.StartDate;
				update.Parameters.Add("@Duration", SqlDbType.Int).Value = meeting.Duration;
				update.Parameters.Add("@Recurrence", SqlDbType.VarChar).Value = meeting.Recurrence ?? (object)DBNull.Value;
				update.Parameters.Add("@RecurrenceEndDate", SqlDbType.DateTime2).Value = meeting.RecurrenceEndDate.HasValue ? (object)meeting.RecurrenceEndDate.Value : DBNull.Value;
				update.Parameters.Add("@Color", SqlDbType.Int).Value = meeting.Color;
				update.Parameters.Add("@Timestamp", SqlDbType.DateTime2).Value = meeting.Timestamp.Value;
				update.Parameters.Add("@MeetingGUID", SqlDbType.UniqueIdentifier).Value = meeting.Guid.Value;

				update.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// meetings is enumerated twice, once by Count() and once by ToList(); with dryrun true
		/// only the message is written.
		/// </summary>
		public static void UpdateIn(this IEnumerable<Meeting> meetings, SqlConnection db, string server, bool dryrun)
		{
			if(meetings == null)
				throw new ArgumentNullException("meetings");
			if(db == null)
				throw new ArgumentNullException("db");
			
			Console.WriteLine("Updating " + meetings.Count().ToString() + " meetings on server " + server + ".");
			if(!dryrun)
				meetings.ToList().ForEach(m => UpdateIn(m, db));
		}

		/// <summary>
		/// Located by TagGUID. A null MeetingKey is written as NULL, which detaches the tag from
		/// its meeting.
		/// </summary>
		public static void UpdateIn(this Tag tag, SqlConnection db)
		{
			if(tag == null)
				throw new ArgumentNullException("tag");
			if(db == null)
				throw new ArgumentNullException("db");
			
			using(var update = new SqlCommand(
@"update dbo.Tag
set dbo.Tag.TagName = @TagName,
    dbo.Tag.UserID = @UserID,
    dbo.Tag.MeetingKey = @MeetingKey,
    dbo.Tag.[Timestamp] = @Timestamp
where dbo.Tag.TagGUID = @TagGUID", db))
			{
				update.CommandType = CommandType.Text;
				update.Parameters.Add("@TagName", SqlDbType.VarChar).Value = tag.TagName;
				update.Parameters.Add("@UserID", SqlDbType.Int).Value = tag.UserID.HasValue ? (object)tag.UserID.Value : DBNull.Value;
				update.Parameters.Add("@MeetingKey", SqlDbType.Int).Value = tag.MeetingKey.HasValue ? (object)tag.MeetingKey.Value : DBNull.Value;
				update.Parameters.Add("@Timestamp", SqlDbType.DateTime2).Value = tag.Timestamp.Value;
				update.Parameters.Add("@TagGUID", SqlDbType.UniqueIdentifier).Value = tag.Guid.Value;

				update.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same pattern as the meeting overload: print the count, then update at once unless dryrun
		/// is set.
		/// </summary>
		public static void UpdateIn(this IEnumerable<Tag> tags, SqlConnection db, string server, bool dryrun)
		{
			if(tags == null)
				throw new ArgumentNullException("tags");
			if(db == null)
				throw new ArgumentNullException("db");
			
			Console.WriteLine("Updating " + tags.Count().ToString() + " tag on server " + server + ".");
			if(!dryrun)
				tags.ToList().ForEach(t => UpdateIn(t, db));
		}

		/// <summary>
		/// Each tuple pairs an assignment with its new creator; the items are updated one by one in
		/// list order.
		/// </summary>
		public static void UpdateCreatorOfTagAssignments(this IList<(TagAssignment tag, int creator)> tagAssignments)
		{
			if(tagAssignments == null)
				throw new ArgumentNullException(nameof(tagAssignments));

			tagAssignments.ToList().ForEach(e => UpdateCreatorOfTagAssignment(e.tag, e.creator));
		}

		/// <summary>
		/// Matches on StudyKey and TagKey only, so every assignment row for that study and tag gets
		/// the new creator, whatever its old Creator or CreationDate.
		/// </summary>
		public static void UpdateCreatorOfTagAssignment(this TagAssignment tagAssignment, int creator)
		{
			if(tagAssignment == null)
				throw new ArgumentNullException(nameof(tagAssignment));
			
			const string cmdTxt = "update TagAssignment set Creator = @Creator where StudyKey = @StudyKey and TagKey = @TagKey";
			// Runs on the connection the assignment was read from rather than on a passed-in one.
			// The braces below are a plain block, and the command is disposed when the method
			// returns.
			using var cmd = new SqlCommand(cmdTxt, tagAssignment.OriginDatabase);
			{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Add("@Creator", SqlDbType.Int).Value = creator;
				cmd.Parameters.Add("@StudyKey", SqlDbType.Int).Value = tagAssignment.StudyKey;
				cmd.Parameters.Add("@TagKey", SqlDbType.Int).Value = tagAssignment.TagKey;

				cmd.ExecuteNonQuery();
			}
		}

		public static void UpdateCreatorOfTagOfflines(this IList<(TagOffline tag, int creator)> tagOfflines)
		{
			if(tagOfflines == null)
				throw new ArgumentNullException(nameof(tagOfflines));

			tagOfflines.ToList().ForEach(e => UpdateCreatorOfTagOffline(e.tag, e.creator));
		}

		/// <summary>
		/// Same as the assignment version, matched on StudyInstanceUID and TagKey and run on
		/// tagOffline.OriginDatabase.
		/// </summary>
		public static void UpdateCreatorOfTagOffline(this TagOffline tagOffline, int creator)
		{
			if(tagOffline == null)
				throw new ArgumentNullException(nameof(tagOffline));
			
			const string cmdTxt = "update TagOffline set Creator = @Creator where StudyInstanceUID = @StudyInstanceUID and TagKey = @TagKey";
			using var cmd = new SqlCommand(cmdTxt, tagOffline.OriginDatabase);
			{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Add("@Creator", SqlDbType.Int).Value = creator;
				cmd.Parameters.Add("@StudyInstanceUID", SqlDbType.NVarChar).Value = tagOffline.StudyInstanceUID;
				cmd.Parameters.Add("@TagKey", SqlDbType.Int).Value = tagOffline.TagKey;

				cmd.ExecuteNonQuery();
			}
		}
	}
}
