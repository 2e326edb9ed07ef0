/*
 * Points a user share at another user by rewriting its ID column on the share's own database. The
 * target login is the constructor default or, when that is null, one typed at the console. The
 * login is matched case-insensitively against the supplied users. Type reports AutoPreserve when a
 * default exists and Interactive otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using System.Data;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignUserShareToAnotherUser : IExecutable
	{
		private readonly List<ShortUser> users;
		private readonly string defaultUser;

		public AssignUserShareToAnotherUser(UserShare userShare, List<ShortUser> users, string defaultUser)
		{
			UserShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
			// Only user shares ('U') are accepted, since the ID column receives a user ID below.
			if (UserShare.Type != 'U')
			{
				throw new ArgumentException("UserShare must be of type user");
			}

			this.users = users ?? throw new ArgumentNullException(nameof(users));
			this.defaultUser = defaultUser;
		}

		public UserShare UserShare { get; }

		public ExecutableType Type => defaultUser != null ? ExecutableType.AutoPreserve : ExecutableType.Interactive;

		public bool Execute()
		{
			Console.WriteLine($"==> Assigning UserShare to another user.");
			var targetUserLogin = defaultUser;
			if (defaultUser == null)
			{
				Console.Write($"==> Please enter login of target user: ");
				targetUserLogin = Console.ReadLine();
			}

			var targetUserID = this.users.Where(user => user.Login != null && user.Login.Equals(targetUserLogin, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
			if (targetUserID != null)
			{
				// Type, the old ID, KeyType and Key together select the row, so only this share's
				// ID changes to the new user's ID.
				using (SqlCommand command = new SqlCommand("update dbo.UserShare set dbo.UserShare.ID = @targetUserID where dbo.UserShare.Type = @type and dbo.UserShare.ID = @id and dbo.UserShare.KeyType = @keyType and dbo.UserShare.[Key] = @key", UserShare.OriginDatabase))
				{
					command.CommandType = System.Data.CommandType.Text;
					command.Parameters.AddWithValue("@targetUserID", targetUserID.Value);
					command.Parameters.AddWithValue("@type", UserShare.Type);
					command.Parameters.AddWithValue("@id", UserShare.ID);
					command.Parameters.AddWithValue("@keyType", UserShare.KeyType);
					command.Parameters.AddWithValue("@key", UserShare.Key);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				// An unknown login leaves the share as it is, and Execute still returns true.
				Console.WriteLine("==> UNKNOWN user login... Skipping for now.");
			}

			return true;
		}

		public override string ToString()
		{
			return $"Assign UserShare to another user.";
		}
	}
}
