/*
 * Sets the Creator of TagOffline rows without prompting. The login comes from the hint or else
 * from the Creator of the first entry, and if neither yields one Execute returns false without
 * touching any database. Otherwise the login is looked up case-insensitively in each entry's own
 * user list. The matching ID is written as Creator, with the row keyed by StudyInstanceUID and
 * TagKey.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignTagOfflineToOtherUserAutoPreserve : IExecutable
	{
		private readonly IList<(TagOffline, List<ShortUser>)> tagOfflineAndUsers;
		private readonly string targetUserHint;

		public AssignTagOfflineToOtherUserAutoPreserve(IList<(TagOffline, List<ShortUser>)> tagOfflineAndUsers, string targetUserHint)
		{
			this.tagOfflineAndUsers = tagOfflineAndUsers;
			this.targetUserHint = targetUserHint;
		}

		public ExecutableType Type => ExecutableType.AutoPreserve;

		public bool Execute()
		{
			Console.WriteLine("==> Assigning Creator to TagOffline.");
			var targetUser = "";
			var (tagOffline, users) = tagOfflineAndUsers.First();
			var preselectedDefaultUser = targetUserHint ?? users.Where(u => u.UserID == tagOffline.Creator).Select(u => u.Login).FirstOrDefault();
			// The property pattern binds the non-null login to firstUser, which the skip message
			// below reuses.
			if (preselectedDefaultUser is {} firstUser)
			{
				targetUser = firstUser;

				tagOfflineAndUsers.ToList().ForEach(e =>
				{
					// Each entry's user list belongs to its own database, so the same login can
					// resolve to a different ID per entry.
					var targetUserId = e.Item2.Where(user => user.Login != null && user.Login.Equals(targetUser, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID)
						.FirstOrDefault();
					if (targetUserId != null)
					{
						using (SqlCommand command = new SqlCommand(
							"update dbo.TagOffline set dbo.TagOffline.Creator = @targetUserId where dbo.TagOffline.StudyInstanceUID = @studyInstanceUID and dbo.TagOffline.TagKey = @tagKey", e.Item1.OriginDatabase))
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
						// An entry without the login is left unchanged, and the method still
						// reports success.
						Console.WriteLine($"==> UNKNOWN user ({firstUser})... Skipping for now.");
					}
				});
			}
			else
			{
				return false;
			}

			return true;
		}

		public override string ToString()
		{
			return $"Set Creator to same user on all systems automatically.";
		}
	}
}
