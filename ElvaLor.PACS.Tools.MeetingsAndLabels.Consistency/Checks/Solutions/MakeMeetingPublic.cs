/*
 * Sets the BaseTagUserID column of one Meeting row, found by its key, to null in the database the
 * meeting was read from. The row stays in place, and no user input is needed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    public class MakeMeetingPublic : IExecutable
    {
        public Meeting Meeting { get; }
        public MakeMeetingPublic(Meeting meeting)
        {
            this.Meeting = meeting ?? throw new ArgumentNullException(nameof(meeting));
        }

        /// <summary>
        /// AutoPreserve, not AutoDelete, because the meeting row is kept and only one of its
        /// columns changes.
        /// </summary>
        public ExecutableType Type { get { return ExecutableType.AutoPreserve; } }


        public bool Execute()
        {
            Console.WriteLine($"==> Making Meeting with Key {Meeting.Key} and name {Meeting.BaseTagName} public.");

            // The command runs on Meeting.OriginDatabase, which must already be open. If no row
            // has this key, nothing is updated.
            using (SqlCommand command = new SqlCommand($@"update dbo.Meeting set dbo.Meeting.BaseTagUserID = null where dbo.Meeting.MeetingKey = @meetingKey",
                    Meeting.OriginDatabase))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@meetingKey", Meeting.Key);
                command.ExecuteNonQuery();
            }

            // Returns true even when no rows matched. A failing query throws rather than returning
            // false.
            return true;
        }

        public override string ToString()
        {
            return $"Make Meeting with Key {Meeting.Key} and name {Meeting.BaseTagName} public";
        }
    }
}
