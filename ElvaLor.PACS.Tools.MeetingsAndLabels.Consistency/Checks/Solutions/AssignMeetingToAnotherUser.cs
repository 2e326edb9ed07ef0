/*
 * Moves a meeting to another owner by updating its BaseTagUserID. The target login comes from a
 * preset default, or from console input when no default is given. The login is matched
 * case-insensitively against the supplied users. If no user matches, the database is left
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    public class AssignMeetingToAnotherUser : IExecutable
    {
        private readonly List<ShortUser> users;
        private readonly string? defaultUser;

        public AssignMeetingToAnotherUser(Meeting meeting, List<ShortUser> users, string? defaultUser)
        {
            Meeting = meeting ?? throw new ArgumentNullException(nameof(meeting));
            this.users = users ?? throw new ArgumentNullException(nameof(users));
            this.defaultUser = defaultUser;
        }

        public Meeting Meeting { get; }

        /// <summary>
        /// Interactive exactly when no default login was given, meaning Execute will prompt on the
        /// console.
        /// </summary>
        public ExecutableType Type => defaultUser is null ? ExecutableType.Interactive : ExecutableType.AutoPreserve;

        public bool Execute()
        {
            Console.WriteLine($"==> Assigning Meeting with Key {Meeting.Key} and name {Meeting.BaseTagName} to another user.");
            var targetUserLogin = defaultUser;
            if (defaultUser is null)
            {
                Console.Write("==> Please enter login of target user: ");
                // ReadLine returns null at end of input. In that case no login matches and the
                // meeting is skipped.
                targetUserLogin = Console.ReadLine();
            }
            // The cast to int? makes FirstOrDefault yield null rather than 0 when no login
            // matches. Users with a null Login are ignored, and the first match wins if logins
            // repeat.
            int? targetUserID = this.users.Where(user => user.Login != null && user.Login.Equals(targetUserLogin, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
            if (targetUserID != null) {
                using SqlCommand cmd = new SqlCommand("update dbo.Meeting set dbo.Meeting.BaseTagUserID = @targetUserID where dbo.Meeting.MeetingKey = @meetingKey", Meeting.OriginDatabase);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("@targetUserID", targetUserID.Value);
                cmd.Parameters.AddWithValue("@meetingKey", Meeting.Key);
                cmd.ExecuteNonQuery();
            } else
            {
                Console.WriteLine("==> UNKNOWN user login... Skipping for now.");
            }
            // Returns true even when the meeting was skipped.
            return true;
        }

        public override string ToString()
        {
            return $"Assign Meeting with key {Meeting.Key} and name {Meeting.BaseTagName} to another user.";
        }
    }
}
