/*
 * Deletes meetings, tags and the rows that refer to them from a SQL Server database, through
 * extension methods on model objects and on the connection. The meeting and tag methods run
 * several parameterized statements in a fixed order, detaching or deleting dependent Tag,
 * TagAssignment, TagOffline and UserShare rows before the row they point at. One statement in each
 * of those two methods runs only when ReadHelper.IsPost7_1_14d is true for the connection. The
 * RemoveAll methods issue table-wide deletes with no per-item filter.
 */
namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Database
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

	public static class RemoveHelper
	{
		/// <summary>
		/// Prints the count from meetings.Count(), which enumerates the source once. With dryrun
		/// true it returns meetings unchanged. Otherwise it returns a deferred Select, so no row is
		/// deleted until the caller enumerates it, and each further enumeration runs the deletes
		/// again. server is only used in the message.
		/// </summary>
		public static IEnumerable<Meeting> RemoveFrom(this IEnumerable<Meeting> meetings, SqlConnection db, string server, bool dryrun)
		{
			Console.WriteLine("Found " + meetings.Count().ToString() + " Meetings on " + server + " to remove.");
			return dryrun ? meetings : RemoveFrom(meetings, db);
		}

		/// <summary>
		/// Removes one meeting by its Key and returns the same object, so it can serve as a Select
		/// projection.
		/// </summary>
		public static Meeting RemoveFrom(this Meeting meeting, SqlConnection db)
		{
			if(meeting == null)
				throw new ArgumentNullException("meeting");
			if(db == null)
				throw new ArgumentNullException("db");

			// Nulls MeetingKey on every tag pointing at this meeting, so no Tag row still refers
			// to the key once the meeting row is gone; the tags themselves are kept.
			using(var unsetTagMeetingKey = new SqlCommand("update dbo.Tag set dbo.Tag.MeetingKey = null where dbo.Tag.MeetingKey = @meetingKey", db))
			{
				unsetTagMeetingKey.CommandType = CommandType.Text;
				unsetTagMeetingKey.Parameters.Add("@meetingKey", SqlDbType.Int).Value = meeting.Key;
				unsetTagMeetingKey.ExecuteNonQuery();
			}

			// The meeting's UserShare rows, marked by KeyType 'M', are removed only when this
			// check is true.
			if(ReadHelper.IsPost7_1_14d(db))
			{
				using(var deleteMeetingUserShare = new SqlCommand("delete from dbo.UserShare where dbo.UserShare.KeyType = 'M' and dbo.UserShare.[Key] = @meetingKey", db))
				{
					deleteMeetingUserShare.CommandType = CommandType.Text;
					deleteMeetingUserShare.Parameters.Add("@meetingKey", SqlDbType.Int).Value = meeting.Key;
					deleteMeetingUserShare.ExecuteNonQuery();
				}
			}

			// Runs last, after the tag and share rows naming this key have been handled.
			using(var deleteMeeting = new SqlCommand("delete from dbo.Meeting where dbo.Meeting.MeetingKey = @meetingKey", db))
			{
				deleteMeeting.CommandType = CommandType.Text;
				deleteMeeting.Parameters.Add("@meetingKey", SqlDbType.Int).Value = meeting.Key;
				deleteMeeting.ExecuteNonQuery();
			}

			return meeting;
		}

		/// <summary>
		/// The null checks run at call time, but the Select is deferred, so each
		/// RemoveFrom(meeting, db) runs only when the result is enumerated.
		/// </summary>
		static IEnumerable<Meeting> RemoveFrom(this IEnumerable<Meeting> meetings, SqlConnection db)
		{
			if(meetings == null)
				throw new ArgumentNullException("meetings");
			if(db == null)
				throw new ArgumentNullException("db");

			return meetings.Select(meeting => RemoveFrom(meeting, db));
		}

		/// <summary>
		/// Removes one tag by its Key in this order: its assignments, its offline rows (only when
		/// ReadHelper.IsPost7_1_14d is true), its UserShare rows with KeyType 'T', and then the Tag
		/// row itself. After that, nothing left in those tables refers to the deleted key. Returns
		/// the same tag.
		/// </summary>
		public static Tag RemoveFrom(this Tag tag, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(tag == null)
				throw new ArgumentNullException("tag");

			using(var deleteTagAssignment = new SqlCommand("delete from dbo.TagAssignment where dbo.TagAssignment.TagKey = @tagKey", db))
			{
				deleteTagAssignment.CommandType = CommandType.Text;
				deleteTagAssignment.Parameters.Add("@tagKey", SqlDbType.Int).Value = tag.Key;
				deleteTagAssignment.ExecuteNonQuery();
			}

			if(ReadHelper.IsPost7_1_14d(db))
			{
				using(var deleteTagOffline = new SqlCommand("delete from dbo.TagOffline where dbo.TagOffline.TagKey = @tagKey", db))
				{
					deleteTagOffline.CommandType = CommandType.Text;
					deleteTagOffline.Parameters.Add("@tagKey", SqlDbType.Int).Value = tag.Key;
					deleteTagOffline.ExecuteNonQuery();
				}
			}
			
			using(var deleteTagUserShare = new SqlCommand("delete from dbo.UserShare where dbo.UserShare.KeyType = 'T' and dbo.UserShare.[Key] = @tagKey", db))
			{
				deleteTagUserShare.CommandType = CommandType.Text;
				deleteTagUserShare.Parameters.Add("@tagKey", SqlDbType.Int).Value = tag.Key;
				deleteTagUserShare.ExecuteNonQuery();
			}
			
			using(var deleteTag= new SqlCommand("delete from dbo.Tag where dbo.Tag.TagKey = @tagKey", db))
			{
				deleteTag.CommandType = CommandType.Text;
				deleteTag.Parameters.Add("@tagKey", SqlDbType.Int).Value = tag.Key;
				deleteTag.ExecuteNonQuery();
			}

			return tag;
		}

		/// <summary>
		/// Same dry-run pattern as the meeting overload, but the message names db.DataSource; with
		/// dryrun false the returned sequence deletes lazily as it is enumerated.
		/// </summary>
		public static IEnumerable<Tag> RemoveFrom(this IEnumerable<Tag> tags, SqlConnection db, bool dryrun)
		{
			if(tags == null)
				throw new ArgumentNullException("tags");
			if(db == null)
				throw new ArgumentNullException("db");

			Console.WriteLine("Found " + tags.Count().ToString() + " Tags on " + db.DataSource + " to remove.");
			return dryrun ? tags : RemoveFrom(tags, db);
		}
		
		static IEnumerable<Tag> RemoveFrom(this IEnumerable<Tag> tags, SqlConnection db)
		{
			if(tags == null)
				throw new ArgumentNullException("tags");
			if(db == null)
				throw new ArgumentNullException("db");

			return tags.Select(tag => RemoveFrom(tag, db));
		}

		/// <summary>
		/// Deletes only a row whose TagKey, StudyKey, Creator and CreationDate all match the
		/// object. If none matches, nothing happens and no error is raised, since the affected-row
		/// count is ignored.
		/// </summary>
		public static void RemoveFrom(this TagAssignment tagAssignment, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(tagAssignment == null)
				throw new ArgumentNullException("tagAssignment");

			using(var delete = new SqlCommand("delete from dbo.TagAssignment where dbo.TagAssignment.TagKey = @TagKey and dbo.TagAssignment.StudyKey = @StudyKey and dbo.TagAssignment.Creator = @Creator and dbo.TagAssignment.CreationDate = @CreationDate", db))
			{
				delete.Parameters.Add("@TagKey", SqlDbType.Int).Value = tagAssignment.TagKey;
				delete.Parameters.Add("@StudyKey", SqlDbType.Int).Value = tagAssignment.StudyKey;
				delete.Parameters.Add("@Creator", SqlDbType.Int).Value = tagAssignment.Creator;
				delete.Parameters.Add("@CreationDate", SqlDbType.DateTime).Value = tagAssignment.CreationDate;

				delete.CommandType = CommandType.Text;
				delete.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Unlike the IEnumerable overloads, List.ForEach runs every delete immediately, in list
		/// order; an exception on one item stops the remaining ones.
		/// </summary>
		public static void RemoveFrom(this List<TagAssignment> tagAssignments, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(tagAssignments == null)
				throw new ArgumentNullException("tagAssignments");

			tagAssignments.ForEach(tagAssignment => RemoveFrom(tagAssignment, db));
		}

		/// <summary>
		/// Matches TagKey, StudyInstanceUID and Creator together; a missing row is silently
		/// skipped.
		/// </summary>
		public static void RemoveFrom(this TagOffline tagOffline, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(tagOffline == null)
				throw new ArgumentNullException("tagOffline");

			using(var delete = new SqlCommand("delete from dbo.TagOffline where dbo.TagOffline.TagKey = @tagKey and dbo.TagOffline.StudyInstanceUID = @studyUID and dbo.TagOffline.Creator = @creator", db))
			{
				delete.CommandType = CommandType.Text;
				delete.Parameters.Add("@tagKey", SqlDbType.Int).Value = tagOffline.TagKey;
				delete.Parameters.Add("@studyUID", SqlDbType.VarChar).Value = tagOffline.StudyInstanceUID;
				delete.Parameters.Add("@creator", SqlDbType.Int).Value = tagOffline.Creator;

				delete.ExecuteNonQuery();
			}
		}

		public static void RemoveFrom(this List<TagOffline> tagsOffline, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(tagsOffline == null)
				throw new ArgumentNullException("tagsOffline");

			tagsOffline.ForEach(tagOffline => RemoveFrom(tagOffline, db));
		}

		/// <summary>
		/// Matches Type, ID, KeyType and Key together, so only the share with all four values is
		/// deleted.
		/// </summary>
		public static void RemoveFrom(this UserShare userShare, SqlConnection db)
		{
			if(userShare == null)
				throw new ArgumentNullException("userShare");
			if(db == null)
				throw new ArgumentNullException("db");

			using(var delete = new SqlCommand("delete from dbo.UserShare where dbo.UserShare.Type = @type and dbo.UserShare.ID = @id and dbo.UserShare.KeyType = @keyType and dbo.UserShare.[Key] = @key", db))
			{
				delete.CommandType = CommandType.Text;
				delete.Parameters.Add("@type", SqlDbType.Char).Value = userShare.Type;
				delete.Parameters.Add("@id", SqlDbType.Int).Value = userShare.ID;
				delete.Parameters.Add("@keyType", SqlDbType.Char).Value = userShare.KeyType;
				delete.Parameters.Add("@key", SqlDbType.Int).Value = userShare.Key;

				delete.ExecuteNonQuery();
			}
		}

		public static void RemoveFrom(this List<UserShare> userShares, SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			if(userShares == null)
				throw new ArgumentNullException("userShares");

			userShares.ForEach(userShare => RemoveFrom(userShare, db));
		}

		/// <summary>
		/// Deletes every tag that belongs to any meeting. The assignment and offline deletes below
		/// find their rows by joining on these tags, so they have to run before this one; run
		/// afterwards, their join finds nothing and those rows stay.
		/// </summary>
		public static void RemoveAllTagsOfMeetings(this SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");

			using(var deleteTags = new SqlCommand("delete from dbo.Tag where dbo.Tag.MeetingKey is not null", db))
			{
				deleteTags.CommandType = CommandType.Text;
				deleteTags.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes the assignments of every tag with a non-null MeetingKey, found through a join on
		/// dbo.Tag.
		/// </summary>
		public static void RemoveAllTagAssignmentsOfMeetings(this SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			
			using(var deleteTagAssignments = new SqlCommand("delete ta from dbo.TagAssignment ta join dbo.Tag t on ta.TagKey = t.TagKey where t.MeetingKey is not null", db))
			{
				deleteTagAssignments.CommandType = CommandType.Text;
				deleteTagAssignments.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same join as the assignment delete, applied to TagOffline.
		/// </summary>
		public static void RemoveAllOfflineTagAssignmentsOfMeetings(this SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			
			using(var deleteTagAssignmentOffline = new SqlCommand("delete toff from dbo.TagOffline toff join dbo.Tag t on toff.TagKey = t.TagKey where t.MeetingKey is not null", db))
			{
				deleteTagAssignmentOffline.CommandType = CommandType.Text;
				deleteTagAssignmentOffline.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes every meeting share (KeyType 'M') in the table, whether or not its meeting still
		/// exists.
		/// </summary>
		public static void RemoveAllUserSharesOfMeetings(this SqlConnection db)
		{
			if(db == null)
				throw new ArgumentNullException("db");
			
			using(var deleteUserShares = new SqlCommand("delete from dbo.UserShare where dbo.UserShare.KeyType = 'M'", db))
			{
				deleteUserShares.CommandType = CommandType.Text;
				deleteUserShares.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Deletes every Meeting row without touching Tag rows, so tags still holding a MeetingKey
		/// keep it unless RemoveAllTagsOfMeetings or the per-meeting RemoveFrom has handled them.
		/// </summary>
		public static void RemoveAllMeetings(this SqlConnection db)
		{
			if(db == null)
			{
				throw new ArgumentNullException("db");
			}
			
			using var deleteAllMeetings = new SqlCommand("delete from dbo.Meeting", db);
			deleteAllMeetings.CommandType = CommandType.Text;
			deleteAllMeetings.ExecuteNonQuery();
		}
	}
}
