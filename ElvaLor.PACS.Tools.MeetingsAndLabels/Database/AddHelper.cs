/*
 * Copies meetings, tags, tag assignments, offline tags and user shares into SQL Server tables over
 * an open SqlConnection, as extension and static helpers on the model types. For meetings and
 * tags, the public AddTo picks an insert strategy from two version flags: copy the source GUID and
 * timestamp, leave them out, or have the server compute a GUID as an MD5 hash of the row's fields.
 * A dry run writes nothing and only offsets keys. Each insert returns a new model object holding
 * the key the database assigned, read back through an OUTPUT clause. In meeting "hard" mode the
 * source key is written explicitly and kept, which needs IDENTITY_INSERT switched on in AddTo and
 * off again in the list helper, all on the same connection.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Database
{
    /// <summary>
    /// Add object helpers.
    /// </summary>
    public static class AddHelper
    {
        /// <summary>
        /// Add meetings to the database, optionally using generated GUIDs
        /// and Timestamps.
        ///
        /// set hard true for debugging only! never ship this way!
        /// </summary>
        ///
        public static IEnumerable<Meeting> AddTo(
            this IEnumerable<Meeting> meetings,
            SqlConnection db,
            string server,
            bool localPost7_1_14,
            bool remotePost7_1_14,
            bool hard,
            bool dryrun)
        {
            // Arguments are checked before anything is logged or written. meetings is then
            // enumerated several times (Count, the helpers' checks, Select), so a lazily built
            // input sequence is re-evaluated on each pass.
            if (meetings == null)
            {
                throw new ArgumentNullException(nameof(meetings));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // Only logs. server is used for nothing else in this method, and the flags printed
            // here are the ones that choose the insert path below.
            Console.WriteLine("Adding " + meetings.Count() + " meetings with key remap on " + server + ".");
            Console.WriteLine("local Post 7.1.14 "+ localPost7_1_14+" remotePost7_1_14 " + remotePost7_1_14 + ".");
            // With hard set, rows keep their source MeetingKey. IDENTITY_INSERT applies per
            // session, so it must be switched on over this same connection before any insert. The
            // list helpers below switch it off again once every row is written; a dry run writes
            // no row, so it is not switched on then.
            if (hard && !dryrun)
            {
                using (var cmd = new SqlCommand("SET IDENTITY_INSERT dbo.Meeting ON;", db))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // A dry run touches no table. It returns copies whose keys are raised by one million
            // and keeps the origin connection, so 42 becomes 1000042. The Select is lazy and its
            // objects are built only when the caller enumerates the result.
            if (dryrun)
            {
                meetings = meetings
                    .Select(meeting =>
                        new Meeting(meeting.OriginDatabase,
                            meeting.Key + 1000000,
                            meeting.BaseTagName,
                            meeting.BaseTagUserID,
                            meeting.StartDate,
                            meeting.Duration,
                            meeting.Recurrence,
                            meeting.RecurrenceEndDate,
                            meeting.Color,
                            meeting.Guid,
                            meeting.Timestamp));
            }
            else
            {
                // Four flag combinations map to three paths. Both true copies the source GUIDs and
                // timestamps. Local only leaves both columns out. Remote only makes the server
                // derive a GUID per row. Neither true also leaves both columns out. The hard flag
                // is passed through on every path, so each list helper switches IDENTITY_INSERT
                // off after its rows.
                if (localPost7_1_14)
                {
                    if (remotePost7_1_14)
                    {
                        meetings = meetings.AddWithGuidsAndTimestampsTo(db, hard);
                    }
                    else
                    {
                        meetings = meetings.AddWithoutGuidsTo(db, hard);
                    }
                }
                else
                {
                    if (remotePost7_1_14)
                    {
                        meetings = meetings.AddWithGeneratedGuidsTo(db, hard);
                    }
                    else
                    {
                        meetings = meetings.AddWithoutGuidsTo(db, hard);
                    }
                }
            }
            // Outside a dry run this is a materialized list of meetings whose OriginDatabase is
            // the target connection and whose Key is the key now stored in dbo.Meeting.
            return meetings;
        }

        /// <summary>
        /// Inserts one meeting without the MeetingGUID and Timestamp columns. It returns a copy
        /// bound to db whose key is either the identity value the server generated or, with hard
        /// set, the source key. The returned copy still carries the input's Guid and Timestamp even
        /// though neither was written.
        /// </summary>
        private static Meeting AddWithoutGuidTo(this Meeting meeting, SqlConnection db, bool hard)
        {
            if (meeting == null)
            {
                throw new ArgumentNullException(nameof(meeting));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // Default form. MeetingKey is left to the identity column, and OUTPUT
            // inserted.MeetingKey returns the new key as the command's single result value for
            // ExecuteScalar.
            string text =
                @"insert dbo.Meeting (dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color)
output (inserted.MeetingKey)
values (@BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color)
";
            // Hard form names MeetingKey explicitly and has no OUTPUT clause. The server accepts
            // it only while IDENTITY_INSERT is on for dbo.Meeting in this session, which AddTo
            // arranges beforehand.
            if (hard)
            {
                text =
                   @"insert dbo.Meeting (dbo.Meeting.MeetingKey, dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color)
values (@MeetingKey, @BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color)
";
            }

            using (var cmd = new SqlCommand(text, db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                if (hard)
                {
                    // Added only in hard mode, because only the hard statement text refers to
                    // @MeetingKey.
                    cmd.Parameters.Add("@MeetingKey", System.Data.SqlDbType.VarChar).Value =
                        meeting.Key;
                }
                 
                cmd.Parameters.Add("@BaseTagName", System.Data.SqlDbType.VarChar).Value =
                    meeting.BaseTagName;
                // Nullable fields become DBNull.Value when empty so the column receives SQL NULL.
                // The (object) cast lets both branches of the conditional share one type.
                cmd.Parameters.Add("@BaseTagUserID", System.Data.SqlDbType.Int).Value =
                    meeting.BaseTagUserID.HasValue ? (object)meeting.BaseTagUserID.Value : DBNull.Value;
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.StartDate;
                cmd.Parameters.Add("@Duration", System.Data.SqlDbType.Int).Value =
                    meeting.Duration;
                // Recurrence is a reference that may be null; it is sent as NULL rather than as an
                // empty string.
                cmd.Parameters.Add("@Recurrence", System.Data.SqlDbType.VarChar).Value =
                    meeting.Recurrence == null ? (object)DBNull.Value : meeting.Recurrence;
                cmd.Parameters.Add("@RecurrenceEndDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.RecurrenceEndDate.HasValue ? (object)meeting.RecurrenceEndDate.Value : DBNull.Value;
                cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value =
                    meeting.Color;

                // Starts from the source key. Hard mode keeps it, because the row was written with
                // that key. Otherwise it is replaced by the identity value read from the OUTPUT
                // clause.
                int key = meeting.Key;
                if (hard)
                {
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // ExecuteScalar returns the first column of the first row, here
                    // inserted.MeetingKey. The cast to int assumes the identity column is an int.
                    key = (int) cmd.ExecuteScalar();
                }

                return new Meeting(db, key, meeting.BaseTagName, meeting.BaseTagUserID, meeting.StartDate, meeting.Duration, meeting.Recurrence, meeting.RecurrenceEndDate, meeting.Color, meeting.Guid, meeting.Timestamp);
            }
        }

        /// <summary>
        /// Inserts every meeting through AddWithoutGuidTo, in input order. ToList forces all
        /// inserts to run now rather than lazily, so every row is written before IDENTITY_INSERT is
        /// switched off below. A lazy Select would run the inserts only after that switch.
        /// </summary>
        private static IEnumerable<Meeting> AddWithoutGuidsTo(this IEnumerable<Meeting> meetings, SqlConnection db, bool hard)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (meetings == null)
            {
                throw new ArgumentNullException(nameof(meetings));
            }
            List<Meeting> added =  meetings
                .Select(meeting => AddWithoutGuidTo(meeting, db, hard))
                .ToList();
            // Undoes the SET IDENTITY_INSERT ON issued in AddTo. If an insert throws first, this
            // line is not reached and the setting stays on for the session.
            if(hard)
            {
                using (var cmd = new SqlCommand("SET IDENTITY_INSERT dbo.Meeting OFF;", db))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return added;
        }

        /// <summary>
        /// Same insert as AddWithoutGuidTo, but also writes the meeting's own GUID and timestamp,
        /// so both must be set. The key is handled the same way: explicit in hard mode, read from
        /// OUTPUT otherwise.
        /// </summary>
        private static Meeting AddWithGuidAndTimestampTo(this Meeting meeting, SqlConnection db, bool hard)
        {
            if (meeting == null)
            {
                throw new ArgumentNullException(nameof(meeting));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // Checked per meeting as well as by the list helper, because the .Value reads below
            // would otherwise throw InvalidOperationException instead of this clearer message.
            if (meeting.Timestamp == null)
            {
                throw new ArgumentException("Meeting must have a valid timestamp");
            }

            if (meeting.Guid == null)
            {
                throw new ArgumentException("Meeting must have a valid GUID");
            }


            // Same two statement forms as the GUID-less insert, with MeetingGUID and Timestamp
            // appended to both column lists.
            string text =
                @"insert dbo.Meeting (dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color, dbo.Meeting.MeetingGUID, dbo.Meeting.Timestamp)
output (inserted.MeetingKey)
values (@BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color, @MeetingGUID, @Timestamp)
";
            if (hard)
            {
                text =
                    @"insert dbo.Meeting (dbo.Meeting.MeetingKey, dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color, dbo.Meeting.MeetingGUID, dbo.Meeting.Timestamp)
values (@MeetingKey, @BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color, @MeetingGUID, @Timestamp)
";
            }

            using (var cmd = new SqlCommand(text, db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                if (hard)
                {
                    cmd.Parameters.Add("@MeetingKey", System.Data.SqlDbType.VarChar).Value =
                        meeting.Key;
                }

                cmd.Parameters.Add("@BaseTagName", System.Data.SqlDbType.VarChar).Value =
                    meeting.BaseTagName;
                cmd.Parameters.Add("@BaseTagUserID", System.Data.SqlDbType.Int).Value =
                    meeting.BaseTagUserID.HasValue ? (object)meeting.BaseTagUserID.Value : DBNull.Value;
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.StartDate;
                cmd.Parameters.Add("@Duration", System.Data.SqlDbType.Int).Value =
                    meeting.Duration;
                cmd.Parameters.Add("@Recurrence", System.Data.SqlDbType.VarChar).Value =
                    meeting.Recurrence == null ? (object)DBNull.Value : meeting.Recurrence;
                cmd.Parameters.Add("@RecurrenceEndDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.RecurrenceEndDate.HasValue ? (object)meeting.RecurrenceEndDate.Value : DBNull.Value;
                cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value =
                    meeting.Color;
                // UniqueIdentifier and DateTime2 carry the source values without conversion.
                // DateTime2 keeps fractional precision that DateTime would round.
                cmd.Parameters.Add("@MeetingGUID", System.Data.SqlDbType.UniqueIdentifier).Value =
                    meeting.Guid.Value;
                cmd.Parameters.Add("@Timestamp", System.Data.SqlDbType.DateTime2).Value =
                    meeting.Timestamp.Value;

                int key = meeting.Key;
                if (hard)
                {
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    key = (int) cmd.ExecuteScalar();
                }

                return new Meeting(db, key, meeting.BaseTagName, meeting.BaseTagUserID, meeting.StartDate, meeting.Duration, meeting.Recurrence, meeting.RecurrenceEndDate, meeting.Color, meeting.Guid, meeting.Timestamp);
            }
        }

        /// <summary>
        /// Validates the whole sequence up front, so a missing GUID or timestamp on any meeting
        /// stops the call before the first row is written. Then it inserts each meeting in order
        /// and switches IDENTITY_INSERT off in hard mode.
        /// </summary>
        private static IEnumerable<Meeting> AddWithGuidsAndTimestampsTo(
            this IEnumerable<Meeting> meetings, SqlConnection db, bool hard)
        {
            if (meetings == null)
            {
                throw new ArgumentNullException(nameof(meetings));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // Each of these checks is a separate full pass over meetings, before the insert pass.
            if (meetings.Where(m => m.Guid == null).Count() > 0)
            {
                throw new System.ArgumentException(
                    "At least one meeting in meetings does not have a GUID set");
            }

            if (meetings.Where(m => m.Timestamp == null).Count() > 0)
            {

                throw new System.ArgumentException(
                    "At least one meeting in meetings does not have a Timestamp set");
            }

            // Materialized for the same reason as in AddWithoutGuidsTo: all hard-mode inserts must
            // finish before IDENTITY_INSERT is turned off.
            List<Meeting> added = meetings
                .Select(meeting => AddWithGuidAndTimestampTo(meeting, db, hard))
                .ToList();
            if(hard)
            {
                using (var cmd = new SqlCommand("SET IDENTITY_INSERT dbo.Meeting OFF;", db))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return added;
        }

        /// <summary>
        /// For sources without GUIDs, the server derives one. It hashes the meeting's fields with
        /// MD5 and casts the 16-byte digest to a uniqueidentifier, so identical field values always
        /// give the same GUID. The Timestamp column is not written here, and the returned Meeting
        /// carries the input's Guid and Timestamp, not the generated GUID.
        /// </summary>
        private static Meeting AddWithGeneratedGuidTo(this Meeting meeting, SqlConnection db, bool hard)
        {
            if (meeting == null)
            {
                throw new ArgumentNullException(nameof(meeting));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // The owner's Login is looked up by BaseTagUserID and joined into the hash in place of
            // the numeric ID. If no user matches, @login stays NULL and coalesce turns it into an
            // empty string. Dates are converted with style 121, and nullable fields become ''
            // before being joined with '|', so each field change alters the hash input.
            string text =
                @"declare @login varchar(64)
select @login = dbo.UserEntries.Login from dbo.UserEntries where dbo.UserEntries.UserID = @BaseTagUserID

declare @MeetingGUID uniqueidentifier
set @MeetingGUID = cast(hashbytes('md5', @BaseTagName + '|'
                           + coalesce(@login, '') + '|'
                           + convert(varchar(25), @StartDate, 121) + '|'
                           + cast(@Duration as varchar(20)) + '|'
                           + coalesce(@Recurrence, '') + '|'
                           + coalesce(convert(varchar(25), @RecurrenceEndDate, 121), '') + '|'
                           + cast(@Color as varchar(20))
                     ) as uniqueidentifier)

";
            // One of the two insert forms is appended to the shared GUID batch. The whole text
            // runs as one batch, so the local variables declared above are visible to the insert.
            if (hard)
            {
                text = text + @"insert dbo.Meeting (dbo.Meeting.MeetingKey, dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color, dbo.Meeting.MeetingGUID)
values (@MeetingKey, @BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color, @MeetingGUID)
";
            }
            else
            {
                text = text + @"insert dbo.Meeting (dbo.Meeting.BaseTagName, dbo.Meeting.BaseTagUserID, dbo.Meeting.StartDate, dbo.Meeting.Duration, dbo.Meeting.Recurrence, dbo.Meeting.RecurrenceEndDate, dbo.Meeting.Color, dbo.Meeting.MeetingGUID)
output (inserted.MeetingKey)
values (@BaseTagName, @BaseTagUserID, @StartDate, @Duration, @Recurrence, @RecurrenceEndDate, @Color, @MeetingGUID)
";
            }

            using (var cmd = new SqlCommand(text, db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                if (hard)
                {
                    cmd.Parameters.Add("@MeetingKey", System.Data.SqlDbType.VarChar).Value =
                        meeting.Key;
                }
                cmd.Parameters.Add("@BaseTagName", System.Data.SqlDbType.VarChar).Value =
                    meeting.BaseTagName;
                cmd.Parameters.Add("@BaseTagUserID", System.Data.SqlDbType.Int).Value =
                    meeting.BaseTagUserID.HasValue ? (object)meeting.BaseTagUserID.Value : DBNull.Value;
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.StartDate;
                cmd.Parameters.Add("@Duration", System.Data.SqlDbType.Int).Value =
                    meeting.Duration;
                cmd.Parameters.Add("@Recurrence", System.Data.SqlDbType.VarChar).Value =
                    meeting.Recurrence == null ? (object)DBNull.Value : meeting.Recurrence;
                cmd.Parameters.Add("@RecurrenceEndDate", System.Data.SqlDbType.DateTime).Value =
                    meeting.RecurrenceEndDate.HasValue ? (object)meeting.RecurrenceEndDate.Value : DBNull.Value;
                cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value =
                    meeting.Color;

                // In the non-hard batch, the SELECT that fills @login returns no result set, so
                // ExecuteScalar reads the first value produced, the OUTPUT key.
                int key = meeting.Key;
                if (hard)
                {
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    key = (int) cmd.ExecuteScalar();
                }
                // db becomes the origin of the returned copy, as in the other single-row inserts.
                return new Meeting(db, key, meeting.BaseTagName, meeting.BaseTagUserID, meeting.StartDate, meeting.Duration, meeting.Recurrence, meeting.RecurrenceEndDate, meeting.Color, meeting.Guid, meeting.Timestamp);
            }
        }

        /// <summary>
        /// Inserts each meeting with a server-generated GUID, in order. The list is materialized
        /// before IDENTITY_INSERT is switched off in hard mode.
        /// </summary>
        private static IEnumerable<Meeting> AddWithGeneratedGuidsTo(
            this IEnumerable<Meeting> meetings, SqlConnection db, bool hard)
        {
            if (meetings == null)
            {
                throw new ArgumentNullException(nameof(meetings));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            List<Meeting> added = meetings
                .Select(meeting => AddWithGeneratedGuidTo(meeting, db, hard))
                .ToList();
            if(hard)
            {
                using (var cmd = new SqlCommand("SET IDENTITY_INSERT dbo.Meeting OFF;", db))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return added;
        }


        /// <summary>
        /// Add tags to the database
        /// </summary>
        public static IEnumerable<Tag> AddTo(this IEnumerable<Tag> tags, SqlConnection db, string server, bool localPost7_1_14, bool remotePost7_1_14, bool dryrun)
        {
            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // Logs the count, which is one enumeration of tags. Unlike meetings, tags have no hard
            // mode, so every path lets the server assign TagKey.
            Console.WriteLine("Adding " + tags.Count() + " tags with key remap on " + server + ".");
            Console.WriteLine("local Post 7.1.14 "+ localPost7_1_14+" remotePost7_1_14 " + remotePost7_1_14 + ".");
            // A dry run writes nothing and returns lazily built copies with keys raised by one
            // million, for example 7 becomes 1000007. MeetingKey is copied unchanged.
            if (dryrun)
            {
                tags = tags
                    .Select(tag =>
                        new Tag(tag.OriginDatabase,
                            tag.Key + 1000000,
                            tag.TagName,
                            tag.UserID,
                            tag.MeetingKey,
                            tag.Guid,
                            tag.Timestamp));
            }
            else
            {
                // Same flag-to-path mapping as for meetings. Every tag helper returns a lazy
                // Select, so no row is inserted until the caller enumerates the result.
                if (localPost7_1_14)
                {
                    if (remotePost7_1_14)
                    {
                        tags = tags.AddWithGuidsAndTimestampsTo(db);
                    }
                    else
                    {
                        tags = tags.AddWithoutGuidsTo(db);
                    }
                }
                else
                {
                    if (remotePost7_1_14)
                    {
                        tags = tags.AddWithGeneratedGuidsTo(db);
                    }
                    else
                    {
                        tags = tags.AddWithoutGuidsTo(db);
                    }
                }
            }
            // Each enumeration of this sequence runs the tag inserts again. The caller should
            // enumerate it exactly once, for example with ToList, to write each tag once.
            return tags;
        }

        /// <summary>
        /// Inserts one tag with its own GUID and timestamp. It returns a copy bound to db with the
        /// TagKey generated by the server, read through OUTPUT inserted.TagKey.
        /// </summary>
        public static Tag AddTagWithGuidAndTimestampTo(this Tag tag, SqlConnection db)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tag.Timestamp == null)
            {
                throw new ArgumentException("Tag must have a valid timestamp");
            }

            if (tag.Guid == null)
            {
                throw new ArgumentException("Tag must have a valid GUID");
            }

            using (var st = new SqlCommand(@"insert into dbo.Tag (dbo.Tag.TagName, dbo.Tag.UserID, dbo.Tag.MeetingKey, dbo.Tag.TagGUID, dbo.Tag.Timestamp) output inserted.TagKey values (@TagName, @UserId, @MeetingKey, @TagGUID, @Timestamp)
", db))
            {
                st.CommandType = System.Data.CommandType.Text;
                st.Parameters.Add("@TagName", System.Data.SqlDbType.VarChar).Value =
                tag.TagName;
                st.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value =
                tag.UserID.HasValue ? (object)tag.UserID.Value : DBNull.Value;
                st.Parameters.Add("@MeetingKey", System.Data.SqlDbType.Int).Value =
                tag.MeetingKey.HasValue ? (object)tag.MeetingKey.Value : DBNull.Value;
                st.Parameters.Add("@TagGUID", System.Data.SqlDbType.UniqueIdentifier).Value =
                    tag.Guid.Value;
                st.Parameters.Add("@Timestamp", System.Data.SqlDbType.DateTime2).Value =
                    tag.Timestamp.Value;

                // Casts the OUTPUT value, assuming TagKey is an int column.
                int key = (int) st.ExecuteScalar();
                return new Tag(db, key, tag.TagName, tag.UserID, tag.MeetingKey, tag.Guid, tag.Timestamp);
            }
        }

        /// <summary>
        /// Validates every tag for a GUID and a timestamp before returning, so a missing value
        /// throws here at call time, not later during enumeration. The inserts themselves are
        /// deferred.
        /// </summary>
        public static IEnumerable<Tag> AddWithGuidsAndTimestampsTo(
            this IEnumerable<Tag> tags, SqlConnection db)
        {
            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tags.Where(m => m.Guid == null).Count() > 0)
            {
                throw new System.ArgumentException(
                    "At least one tag in tags does not have a GUID set");
            }

            if (tags.Where(m => m.Timestamp == null).Count() > 0)
            {
                throw new System.ArgumentException(
                    "At least one tag in tags does not have a Timestamp set");
            }

            // Deferred: AddTagAssignment... insert calls happen per element as the result is
            // enumerated, and again on every re-enumeration.
            return tags
                .Select(tag => AddTagWithGuidAndTimestampTo(tag, db));
        }

        /// <summary>
        /// Inserts one tag without TagGUID and Timestamp and returns it with the new TagKey. The
        /// input's Guid and Timestamp are copied into the result unchanged.
        /// </summary>
        public static Tag AddWithoutGuidTo(this Tag tag, SqlConnection db)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            using (var st = new SqlCommand(@"insert into dbo.Tag (dbo.Tag.TagName, dbo.Tag.UserID, MeetingKey) output inserted.TagKey values (@TagName, @UserId, @MeetingKey)
", db))
            {
                st.CommandType = System.Data.CommandType.Text;
                st.Parameters.Add("@TagName", System.Data.SqlDbType.VarChar).Value =
                tag.TagName;
                st.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value =
                tag.UserID.HasValue ? (object)tag.UserID.Value : DBNull.Value;
                st.Parameters.Add("@MeetingKey", System.Data.SqlDbType.Int).Value =
                tag.MeetingKey.HasValue ? (object)tag.MeetingKey.Value : DBNull.Value;

                int key = (int) st.ExecuteScalar();
                return new Tag(db, key, tag.TagName, tag.UserID, tag.MeetingKey, tag.Guid, tag.Timestamp);
            }
        }


        /// <summary>
        /// Wraps AddWithoutGuidTo in a lazy Select. There is no up-front validation beyond the null
        /// checks, so each tag is inserted only when the result is enumerated.
        /// </summary>
        public static IEnumerable<Tag> AddWithoutGuidsTo(
            this IEnumerable<Tag> tags, SqlConnection db)
        {
            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            return tags
                .Select(tag => AddWithoutGuidTo(tag, db));
        }

        /// <summary>
        /// Lets the server derive the tag GUID as an MD5 hash of the tag name and the owner's
        /// Login, and stamps Timestamp with the current UTC time. Unlike the meeting hash,
        /// MeetingKey is not part of the input, so tags with the same name and owner get the same
        /// GUID.
        /// </summary>
        public static Tag AddWithGeneratedGuidTo(this Tag tag, SqlConnection db)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            // If UserId matches no user, @Login stays NULL and coalesce makes it '', so the hash
            // input is the tag name followed by '|'.
            string text =
                @"declare @Login varchar(64)
select @Login = dbo.UserEntries.Login from dbo.UserEntries where dbo.UserEntries.UserID = @UserId

declare @TagGUID uniqueidentifier
set @TagGUID = cast(hashbytes('md5', @TagName + '|'
                           + coalesce(@Login, '')
                     ) as uniqueidentifier)

insert into dbo.Tag(dbo.Tag.TagName, dbo.Tag.UserID, dbo.Tag.MeetingKey, dbo.Tag.TagGUID, dbo.Tag.Timestamp) output inserted.TagKey
values(@TagName, @UserId, @MeetingKey, @TagGUID, SYSUTCDATETIME())
";

            using (var st = new SqlCommand(text, db))
            {
                st.CommandType = System.Data.CommandType.Text;
                st.Parameters.Add("@TagName", System.Data.SqlDbType.VarChar).Value =
                tag.TagName;
                st.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value =
                tag.UserID.HasValue ? (object)tag.UserID.Value : DBNull.Value;
                st.Parameters.Add("@MeetingKey", System.Data.SqlDbType.Int).Value =
                tag.MeetingKey.HasValue ? (object)tag.MeetingKey.Value : DBNull.Value;

                int key = (int) st.ExecuteScalar();
                // The returned Tag keeps the input's Guid and Timestamp, not the GUID and time
                // written by this batch.
                return new Tag(db, key, tag.TagName, tag.UserID, tag.MeetingKey, tag.Guid, tag.Timestamp);
            }
        }

        /// <summary>
        /// Lazy wrapper over AddWithGeneratedGuidTo. Each enumeration runs one insert batch per
        /// tag.
        /// </summary>
        public static IEnumerable<Tag> AddWithGeneratedGuidsTo(
            this IEnumerable<Tag> tags, SqlConnection db)
        {
            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }


            return tags
                .Select(tag => AddWithGeneratedGuidTo(tag, db));
        }

        /// <summary>
        /// Inserts one row into dbo.TagAssignment. Nothing is read back, since the row carries only
        /// given keys and no generated value is returned.
        /// </summary>
        public static void AddTagAssignment (SqlConnection db, TagAssignment tagAssignment)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tagAssignment == null)
            {
                throw new ArgumentNullException(nameof(tagAssignment));
            }


            // TagKey must already refer to a tag in the target database, so tags are expected to
            // be inserted, and their keys known, before assignments that point to them.
            using (var cmd= new SqlCommand(@"insert into dbo.TagAssignment (dbo.TagAssignment.StudyKey, dbo.TagAssignment.TagKey, dbo.TagAssignment.Creator, dbo.TagAssignment.CreationDate) values (@StudyKey, @TagKey, @Creator, @CreationDate)
", db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@StudyKey", System.Data.SqlDbType.Int).Value =
                tagAssignment.StudyKey;
                cmd.Parameters.Add("@TagKey", System.Data.SqlDbType.Int).Value =
                tagAssignment.TagKey;
                cmd.Parameters.Add("@Creator", System.Data.SqlDbType.Int).Value =
                tagAssignment.Creator;
                cmd.Parameters.Add("@CreationDate", System.Data.SqlDbType.DateTime).Value =
                tagAssignment.CreationDate;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts assignments in list order. An exception from one row ends the loop, and rows
        /// already inserted are not removed here. An empty list performs no insert.
        /// </summary>
        public static void AddTagAssignments (SqlConnection db, List<TagAssignment> tagAssignments)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tagAssignments == null)
            {
                throw new ArgumentNullException(nameof(tagAssignments));
            }

            tagAssignments.ForEach((tagAssignment) =>
            {
                AddTagAssignment(db, tagAssignment);
            }
            );
        }

        /// <summary>
        /// Inserts one dbo.TagOffline row, linking a tag to a study by StudyInstanceUID string
        /// rather than by StudyKey.
        /// </summary>
        public static void AddTagOffline (SqlConnection db, TagOffline tagOffline)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tagOffline == null)
            {
                throw new ArgumentNullException(nameof(tagOffline));
            }

            using (var cmd= new SqlCommand(@"insert into dbo.TagOffline (dbo.TagOffline.StudyInstanceUID, dbo.TagOffline.TagKey, dbo.TagOffline.Creator, dbo.TagOffline.CreationDate) values (@StudyInstanceUID, @TagKey, @Creator, @CreationDate)
", db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@StudyInstanceUID", System.Data.SqlDbType.VarChar).Value =
                tagOffline.StudyInstanceUID;
                cmd.Parameters.Add("@TagKey", System.Data.SqlDbType.Int).Value =
                tagOffline.TagKey;
                cmd.Parameters.Add("@Creator", System.Data.SqlDbType.Int).Value =
                tagOffline.Creator;
                cmd.Parameters.Add("@CreationDate", System.Data.SqlDbType.DateTime).Value =
                tagOffline.CreationDate;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts offline tags one by one in list order. The first failure stops the loop, and
        /// earlier rows are not undone here.
        /// </summary>
        public static void AddTagsOffline (SqlConnection db, List<TagOffline> tagsOffline)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tagsOffline == null)
            {
                throw new ArgumentNullException(nameof(tagsOffline));
            }

            tagsOffline.ForEach((tagOffline) =>
            {
                AddTagOffline(db, tagOffline);
            }
            );
        }

        public static void AddUserShare (SqlConnection db, UserShare userShare)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (userShare == null)
            {
                throw new ArgumentNullException(nameof(userShare));
            }

            using (var cmd= new SqlCommand(@"insert into dbo.UserShare (dbo.UserShare.KeyType, dbo.UserShare.[Key], dbo.UserShare.Type, dbo.UserShare.ID) values( @KeyType, @KeyValue, @Type, @ID)
", db))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                // KeyType and Type are sent as SQL char values; their allowed codes are not
                // checked here.
                cmd.Parameters.Add("@KeyType", System.Data.SqlDbType.Char).Value =
                userShare.KeyType;
                cmd.Parameters.Add("@KeyValue", System.Data.SqlDbType.Int).Value =
                userShare.Key;
                cmd.Parameters.Add("@Type", System.Data.SqlDbType.Char).Value =
                userShare.Type;
                cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value =
                userShare.ID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts each share in list order through AddUserShare. A null list throws, while an
        /// empty one does nothing.
        /// </summary>
        public static void AddUserShares (SqlConnection db, List<UserShare> userShares)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (userShares == null)
            {
                throw new ArgumentNullException(nameof(userShares));
            }

            userShares.ForEach((UserShare userShare) =>
            {
                AddUserShare(db, userShare);
            }
            );
        }

    }
}
