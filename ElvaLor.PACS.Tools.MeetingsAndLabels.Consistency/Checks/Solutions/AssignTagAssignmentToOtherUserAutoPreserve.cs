/*
 * Sets the Creator of a group of tag assignments, each in its own database, to the same login. The
 * login is the hint if one is given. Otherwise it is the login of the first assignment's creator,
 * looked up in the first entry's user list. Each entry then resolves that login against its own
 * user list, since user ids differ per system, and its row is updated by StudyKey and TagKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    public class AssignTagAssignmentToOtherUserAutoPreserve : IExecutable
    {
        private readonly IList<(TagAssignment, List<ShortUser>)> tagAssignmentsAndUsers;
        private readonly string targetUserHint;

        public AssignTagAssignmentToOtherUserAutoPreserve(IList<(TagAssignment, List<ShortUser>)> tagAssignmentsAndUsers, string targetUserHint)
        {
            this.tagAssignmentsAndUsers = tagAssignmentsAndUsers ?? throw new ArgumentNullException(nameof(tagAssignmentsAndUsers));
            this.targetUserHint = targetUserHint;
        }

        public ExecutableType Type => ExecutableType.AutoPreserve;

        public bool Execute()
        {
            Console.WriteLine("==> Assigning Creator to TagAssignments.");
            string targetUser = "";
            (TagAssignment tagAssignment, List<ShortUser> users) = tagAssignmentsAndUsers.First();
            var firstUser = targetUserHint;
            if (firstUser is null)
            {
                firstUser = users.Where(u => u.UserID == tagAssignment.Creator).Select(u => u.Login).FirstOrDefault();
            }
            // Returns false without touching any database when there is no hint and the first
            // creator is not among its users.
            if (firstUser is null)
            {
                return false;
            }
            targetUser = firstUser;
            // An entry whose database lacks the login is skipped with a message, and the remaining
            // entries are still updated.
            tagAssignmentsAndUsers.ToList().ForEach(e => {
                // The cast to int? lets a missing login show up as null instead of user id 0.
                int? targetUserID = e.Item2.Where(user => user.Login != null && user.Login.Equals(targetUser, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
                if (targetUserID != null)
                {
                    using SqlCommand cmd = new SqlCommand("update dbo.TagAssignment set dbo.TagAssignment.Creator = @targetUserId where dbo.TagAssignment.StudyKey = @studyKey and dbo.TagAssignment.TagKey = @tagKey", e.Item1.OriginDatabase);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@targetUserId", targetUserID.Value);
                    cmd.Parameters.AddWithValue("@studyKey", e.Item1.StudyKey);
                    cmd.Parameters.AddWithValue("@tagKey", e.Item1.TagKey);
                    cmd.ExecuteNonQuery();
                } else
                {
                    Console.WriteLine($"==> UNKNOWN user ({ firstUser })... Skipping for now.");
                }
            });
            // Returns true even if some entries were skipped.
            return true;
        }

        public override string ToString()
        {
            return "Set Creator to same user on all systems automatically.";
        }
    }
}
