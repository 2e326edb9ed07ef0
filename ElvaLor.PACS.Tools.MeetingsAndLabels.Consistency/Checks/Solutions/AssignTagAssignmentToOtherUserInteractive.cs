/*
 * Sets the Creator of one or more TagAssignment rows to a single user chosen at the console, each
 * row in its own database. Execute first takes a default login from the hint or, failing that,
 * from the creator of the first entry. The operator may accept or override it. The login is then
 * resolved to a user ID separately in each entry's own user list before each update runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignTagAssignmentToOtherUserInteractive : IExecutable
	{
		/// <summary>
		/// Each pair holds a row and the users of the database that row came from, so one login can
		/// map to a different ID in each pair.
		/// </summary>
		private readonly IList<(TagAssignment, List<ShortUser>)> tagAssignmentsAndUsers;
		private readonly string targetUserHint;

		public AssignTagAssignmentToOtherUserInteractive(IList<(TagAssignment, List<ShortUser>)> tagAssignmentsAndUsers, string targetUserHint)
		{
			this.tagAssignmentsAndUsers = tagAssignmentsAndUsers ?? throw new ArgumentNullException(nameof(tagAssignmentsAndUsers));
			this.targetUserHint = targetUserHint;
		}

		public ExecutableType Type => ExecutableType.Interactive;

		public bool Execute()
		{
			Console.WriteLine("==> Assigning Creator to TagAssignments.");
			var targetUser = "";
			// Only the first pair supplies the default, and an empty list makes First throw.
			var (tagAssignment, users) = tagAssignmentsAndUsers.First();
			var preselectedDefaultUser = targetUserHint ?? users.Where(u => u.UserID == tagAssignment.Creator).Select(u => u.Login).FirstOrDefault();
			if (preselectedDefaultUser == null)
			{
				Console.Write($"==> Please enter name of user: ");
				targetUser = Console.ReadLine();
			}
			else
			{
				Console.Write($"==> Please enter name of user [{preselectedDefaultUser}]: ");
				var targetUserInput = Console.ReadLine();
				// An empty answer keeps the bracketed default.
				if (!string.IsNullOrEmpty(targetUserInput))
				{
					targetUser = targetUserInput;
				}
				else
				{
					targetUser = preselectedDefaultUser;
				}
			}

			tagAssignmentsAndUsers.ToList().ForEach(e =>
			{
				// The login match ignores case; a pair whose list lacks the login is reported and
				// skipped, and Execute still returns true.
				var targetUserId = e.Item2.Where(user => user.Login != null && user.Login.Equals(targetUser, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
				if (targetUserId != null)
				{
					// StudyKey and TagKey pick the row, and the command runs on the pair's own
					// connection without opening it.
					using (SqlCommand command = new SqlCommand("update dbo.TagAssignment set dbo.TagAssignment.Creator = @targetUserId where dbo.TagAssignment.StudyKey = @studyKey and dbo.TagAssignment.TagKey = @tagKey", e.Item1.OriginDatabase))
					{
						command.CommandType = System.Data.CommandType.Text;
						command.Parameters.AddWithValue("@targetUserId", targetUserId.Value);
						command.Parameters.AddWithValue("@studyKey", e.Item1.StudyKey);
						command.Parameters.AddWithValue("@tagKey", e.Item1.TagKey);
						command.ExecuteNonQuery();
					}
				}
				else
				{
					Console.WriteLine("==> UNKNOWN user... Skipping for now.");
				}
			});

			return true;
		}

		public override string ToString()
		{
			return $"Set Creator to same user on all systems interactively.";
		}
	}
}
