/*
 * Moves one Tag to another owner by rewriting dbo.Tag.UserID on the tag's own database. When a
 * default login is given, the step runs without prompting and Type reports AutoPreserve. Otherwise
 * the operator types the login and Type reports Interactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using System.Data;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignTagToAnotherUser : IExecutable
	{
		private readonly List<ShortUser> users;
		private readonly string defaultUser;

		public AssignTagToAnotherUser(Tag tag, List<ShortUser> users, string defaultUser)
		{
			Tag = tag ?? throw new ArgumentNullException(nameof(tag));
			this.users = users ?? throw new ArgumentNullException(nameof(users));
			this.defaultUser = defaultUser;
		}

		public Tag Tag { get; }

		/// <summary>
		/// Type and Execute both depend on whether defaultUser is null, so the reported mode
		/// matches whether a prompt appears.
		/// </summary>
		public ExecutableType Type => defaultUser != null ? ExecutableType.AutoPreserve : ExecutableType.Interactive;

		public bool Execute()
		{
			Console.WriteLine($"==> Assigning Tag with Key {Tag.Key} and name {Tag.TagName} to another user.");
			var targetUserLogin = defaultUser;
			if (defaultUser == null)
			{
				Console.Write($"==> Please enter login of target user: ");
				targetUserLogin = Console.ReadLine();
			}

			// The login lookup in the given user list ignores case; no match or a null login
			// leaves the tag unchanged, and Execute returns true either way.
			var targetUserID = this.users.Where(user => user.Login != null && user.Login.Equals(targetUserLogin, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
			if (targetUserID != null)
			{
				using (SqlCommand command = new SqlCommand("update dbo.Tag set dbo.Tag.UserID = @targetUserID where dbo.Tag.TagKey = @tagKey", Tag.OriginDatabase))
				{
					command.CommandType = System.Data.CommandType.Text;
					command.Parameters.AddWithValue("@targetUserID", targetUserID.Value);
					command.Parameters.AddWithValue("@tagKey", Tag.Key);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				Console.WriteLine("==> UNKNOWN user login... Skipping for now.");
			}

			return true;
		}

		public override string ToString()
		{
			return $"Assign Tag with Key {Tag.Key} and name {Tag.TagName} to another user.";
		}
	}
}
