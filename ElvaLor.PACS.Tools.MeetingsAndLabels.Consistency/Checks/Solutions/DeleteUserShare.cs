using System;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that deletes one user share through RemoveHelper.
    /// </summary>
    public class DeleteUserShare : IExecutable
    {
        /// <summary>
        /// The user share to be deleted.
        /// </summary>
        public UserShare UserShare { get; }

        public DeleteUserShare(UserShare userShare)
        {
            // Null is rejected here, since Execute reads the share's keys and connection.
            this.UserShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
        }

        /// <summary>
        /// This task will automatically be performed without any user interaction.
        /// </summary>
        public ExecutableType Type
        {
            get
            {
                return ExecutableType.AutoDelete;
            }
        }


        /// <summary>
        /// Will delete a user share from a given database.
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            // A Type of 'U' is logged as user and any other value as department; a KeyType of 'M'
            // is logged as meeting and any other value as tag.
            Console.WriteLine($"==> Deleting UserShare between {(UserShare.Type == 'U' ? "user" : "department")} ID {UserShare.ID} and {(UserShare.KeyType == 'M'?"meeting":"tag")} Key {UserShare.Key}");
            // The share is removed from the database it was loaded from.
            RemoveHelper.RemoveFrom(UserShare, UserShare.OriginDatabase);
            return true;
        }

        public override string ToString()
        {
            return $"Delete UserShare between between {(UserShare.Type == 'U' ? "user" : "department")} ID {UserShare.ID} and {(UserShare.KeyType == 'M' ? "meeting" : "tag")} Key {UserShare.Key}";
        }
    }
}
