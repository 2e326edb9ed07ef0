using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that folds duplicate meetings into the first meeting of the list.
    /// </summary>
    public class MergeMeetings : IExecutable
    {
        /// <summary>
        /// A list of all meetings to be merged into the first meeting of the given list.
        /// </summary>
        public List<Meeting> Meetings { get; }

        /// <summary>
        /// Create a MergeMeetings instance that performs the merging of multiple meetings, which are now essentially duplicates, into the one Meeting.
        /// Merging is only possible on meetings in the same database.
        /// <para>References of tags etc. to the merged meetings are updated accordingly. UserShares referenceing the duplicated Meetings are also update correspondigly</para>
        /// </summary>
        /// <param name="meetings">A list of at least 2 or more meetings that will be merged into the first one in the given list.</param>
        /// <exception cref="ArgumentNullException"><paramref name="meetings"/> must not be null.</exception>
        /// <exception cref="ArgumentException"><paramref name="meetings"/> must contain at least 2 meetings.</exception>
        public MergeMeetings(List<Meeting> meetings)
        {
            // The list order matters: index 0 is kept as the target and every later entry is
            // merged into it and removed.
            this.Meetings = meetings ?? throw new ArgumentNullException(nameof(meetings));

            // With fewer than two entries there is nothing to merge, so the constructor refuses
            // such a list.
            if (Meetings.Count < 2)
            {
                throw new ArgumentException("A merge requires at least two meetings!");
            }
        }

        /// <summary>
        /// This task will automatically be performed without any user interaction.
        /// </summary>
        public ExecutableType Type { get { return ExecutableType.AutoPreserve; } }


        /// <summary>
        /// Merges all but the first meeting into the first one.
        /// </summary>
        /// <returns><code>true</code> if the merging has succeeded without any exceptions. <code>false</code> likely cannot occur.</returns>
        public bool Execute()
        {
            // The first entry is the survivor and is never changed or removed.
            var targetMeeting = Meetings.First();

            // Each source meeting is handled in turn: its references are moved first and the
            // meeting is removed last. Each statement commits on its own, so a failure partway
            // leaves the earlier sources already merged.
            Meetings.Skip(1).ToList().ForEach(meetingToMerge =>
                {
                    Console.WriteLine($"==> Merging Meeting with Key {meetingToMerge.Key} into Meeting with Key {targetMeeting.Key}.");
                    // Tags are moved to the target before the source meeting is removed, so no tag
                    // is left pointing at a deleted meeting.
                    using (SqlCommand command = new SqlCommand($"update dbo.Tag set dbo.Tag.MeetingKey = @targetKey where dbo.Tag.MeetingKey = @sourceKey",
                        meetingToMerge.OriginDatabase))
                    {
                        command.CommandType = CommandType.Text;

                        command.Parameters.AddWithValue("@targetKey", targetMeeting.Key);
                        command.Parameters.AddWithValue("@sourceKey", meetingToMerge.Key);

                        command.ExecuteNonQuery();
                    }

                    // KeyType 'M' limits this update to meeting shares, since tag shares use the
                    // same Key column.
                    using (SqlCommand command = new SqlCommand($"update dbo.UserShare set dbo.UserShare.[Key] = @targetKey where dbo.UserShare.KeyType = 'M' and dbo.UserShare.[Key] = @sourceKey",
                        meetingToMerge.OriginDatabase))
                    {
                        command.CommandType = CommandType.Text;

                        command.Parameters.AddWithValue("@targetKey", targetMeeting.Key);
                        command.Parameters.AddWithValue("@sourceKey", meetingToMerge.Key);

                        command.ExecuteNonQuery();
                    }

                    // actually remove this meeting
                    RemoveHelper.RemoveFrom(meetingToMerge, meetingToMerge.OriginDatabase);
                });

            return true;
        }

        public override string ToString()
        {
            return $"Merge Meetings";
        }
    }
}
