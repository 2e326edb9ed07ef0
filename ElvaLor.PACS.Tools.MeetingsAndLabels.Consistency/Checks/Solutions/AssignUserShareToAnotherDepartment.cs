/*
 * Points a department share at another department by rewriting its ID column on the share's own
 * database. The target department name comes from the constructor default or, when that is null,
 * from the console. Type reports AutoPreserve or Interactive accordingly. The name is matched
 * case-insensitively against the supplied department list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using System.Data;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
	public class AssignUserShareToAnotherDepartment : IExecutable
	{
		private readonly List<ShortDepartment> departments;
		private readonly string defaultDepartment;

		public AssignUserShareToAnotherDepartment(UserShare userShare, List<ShortDepartment> departments, string defaultDepartment)
		{
			UserShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
			// Only department shares ('D') are accepted, since ID is replaced with a department ID
			// below.
			if (UserShare.Type != 'D')
			{
				throw new ArgumentException("UserShare must be of type department");
			}

			this.departments = departments ?? throw new ArgumentNullException(nameof(departments));
			this.defaultDepartment = defaultDepartment;
		}

		public UserShare UserShare { get; }

		public ExecutableType Type => defaultDepartment != null ? ExecutableType.AutoPreserve : ExecutableType.Interactive;

		public bool Execute()
		{
			Console.WriteLine($"==> Assigning UserShare to another department.");
			var targetDepartment = defaultDepartment;
			if (defaultDepartment == null)
			{
				Console.Write($"==> Please enter name of target department: ");
				targetDepartment = Console.ReadLine();
			}

			var targetDepartmentID = this.departments.Where(department => department.Department != null && department.Department.Equals(targetDepartment, StringComparison.InvariantCultureIgnoreCase)).Select(department => (int?)department.DepartmentID).FirstOrDefault();
			if (targetDepartmentID != null)
			{
				// The old ID sits in the WHERE clause with Type, KeyType and Key, so only this
				// share's row changes; for example, a share with ID 5 moved to department 12 ends
				// with ID 12 and the same Type, KeyType and Key.
				using (SqlCommand command = new SqlCommand("update dbo.UserShare set dbo.UserShare.ID = @targetDepartmentID where dbo.UserShare.Type = @type and dbo.UserShare.ID = @id and dbo.UserShare.KeyType = @keyType and dbo.UserShare.[Key] = @key", UserShare.OriginDatabase))
				{
					command.CommandType = System.Data.CommandType.Text;
					command.Parameters.AddWithValue("@targetDepartmentID", targetDepartmentID.Value);
					command.Parameters.AddWithValue("@type", UserShare.Type);
					command.Parameters.AddWithValue("@id", UserShare.ID);
					command.Parameters.AddWithValue("@keyType", UserShare.KeyType);
					command.Parameters.AddWithValue("@key", UserShare.Key);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				// A name with no match leaves the share untouched, and Execute still returns true.
				Console.WriteLine("==> UNKNOWN department... Skipping for now.");
			}

			return true;
		}

		public override string ToString()
		{
			return $"Assign UserShare to another department.";
		}
	}
}
