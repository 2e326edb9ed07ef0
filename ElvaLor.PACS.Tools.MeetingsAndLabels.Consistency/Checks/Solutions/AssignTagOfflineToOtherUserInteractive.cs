/*
 * Sets the Creator of TagOffline rows to one user chosen at the console. The operator is shown a
 * default login, taken from the hint or else from the first entry's creator, and may type another
 * or press Enter to accept it. The chosen login is then resolved in each entry's own user list.
 * The resulting ID is written as Creator on that entry's database, with the row matched by
 * StudyInstanceUID and TagKey.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignTagOfflineToOtherUserInteractive : IExecutable
	{
		private readonly IList<(TagOffline, List<ShortUser>)> tagOfflineAndUsers;
		private readonly string targetUserHint;

		public AssignTagOfflineToOtherUserInteractive(IList<(TagOffline, List<ShortUser>)> tagOfflineAndUsers, string targetUserHint)
		{
			this.tagOfflineAndUsers = tagOfflineAndUsers ?? throw new ArgumentNullException(nameof(tagOfflineAndUsers));
			this.targetUserHint = targetUserHint;
		}

		public ExecutableType Type => ExecutableType.Interactive;

		public bool Execute()
		{
			Console.WriteLine("==> Assigning Creator to TagOffline.");
			var targetUser = "";
			// Only the first entry decides the default, and an empty list makes First throw.
			var (tagOffline, users) = tagOfflineAndUsers.First();
			var preselectedDefaultUser = targetUserHint ?? users.Where(u => u.UserID == tagOffline.Creator).Select(u => u.Login).FirstOrDefault();
			// With no default, whatever is typed is used as it is; a null from an ended input
			// stream then matches no user.
			if (preselectedDefaultUser == null)
			{
				Console.Write($"==> Please enter name of user: ");
				targetUser = Console.ReadLine();
			}
			else
			{
				Console.Write($"==> Please enter name of user [{preselectedDefaultUser}]: ");
				var targetUserInput = Console.ReadLine();
				if (!string.IsNullOrEmpty(targetUserInput))
				{
					targetUser = targetUserInput;
				}
				else
				{
					targetUser = preselectedDefaultUser;
				}
			}

			tagOfflineAndUsers.ToList().ForEach(e =>
			{
				// The match ignores case, and the resulting ID is specific to each entry's
				// database because each entry carries its own user list.
				var targetUserId = e.Item2.Where(user => user.Login != null && user.Login.Equals(targetUser, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
				if (targetUserId != null)
				{
					using (SqlCommand command = new SqlCommand("update dbo.TagOffline set dbo.TagOffline.Creator = @targetUserId where dbo.TagOffline.StudyInstanceUID = @studyInstanceUID and dbo.TagOffline.TagKey = @tagKey", e.Item1.OriginDatabase))
					{
						command.CommandType = System.Data.CommandType.Text;
						command.Parameters.AddWithValue("@targetUserId", targetUserId.Value);
						command.Parameters.AddWithValue("@studyInstanceUID", e.Item1.StudyInstanceUID);
						command.Parameters.AddWithValue("@tagKey", e.Item1.TagKey);
						command.ExecuteNonQuery();
					}
				}
				else
				{
					// An unmatched entry is skipped, and Execute still returns true.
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
