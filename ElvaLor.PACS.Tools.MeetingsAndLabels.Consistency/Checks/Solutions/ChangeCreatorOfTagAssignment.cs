using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that moves one tag assignment row to a different creator, either automatically to a
    /// fixed default login or to a login typed at the console.
    /// </summary>
    public class ChangeCreatorOfTagAssignment : IExecutable
    {
        /// <summary>
        /// The tag assignment to be reassigned.
        /// </summary>
        public TagAssignment TagAssignment { get; }

        /// <summary>
        /// A list of all users (in the given database).
        /// </summary>
        private readonly List<ShortUser> users;


        /// <summary>
        /// The default user that tag assignments should be assigned to.
        /// </summary>
        private readonly string defaultUser;

        /// <summary>
        /// Create a ChangeCreatorOfTagAssignment instance that re-assigns a tag assignment 
        /// to another user than the invalid creator.
        /// </summary>
        /// <param name="tagAssignment">The tag assignment to be reassigned.</param>
        /// <param name="users">A list of all users (in a given database).</param>
        /// <param name="defaultUser">THe default user that this tag assignment should be move to if existing.</param>
        public ChangeCreatorOfTagAssignment(TagAssignment tagAssignment, List<ShortUser> users, string defaultUser)
        {
            // The tag assignment supplies both the row key and the connection the update runs on,
            // so it is required.
            this.TagAssignment = tagAssignment ?? throw new ArgumentNullException(nameof(tagAssignment));
            this.users = users ?? throw new ArgumentNullException(nameof(users));
            // A null default user is allowed and makes the task interactive; any non-null value,
            // even an empty string, makes it automatic.
            this.defaultUser = defaultUser;
        }

        /// <summary>
        /// Interactive if no default user has been set, otherwise performed automatically.
        /// </summary>
        public ExecutableType Type
        {
            get
            {
                // The choice depends only on whether a default login was given, not on whether
                // that login exists in the user list.
                return defaultUser != null ? ExecutableType.AutoPreserve : ExecutableType.Interactive;
            }
        }


        /// <summary>
        /// Will assign the tag assignment to the default user specified in the constructor of this object or, if none has been set, to the user whose login is entered at the console.
        /// <para>Will not move the tag assignment if the user cannot be found in the list of users.</para>
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {

            Console.WriteLine($"==> Assigning Tag assignment between tag with key {TagAssignment.TagKey} and study key {TagAssignment.StudyKey} to another user as creator.");

            string targetUserLogin = defaultUser;

            // Without a default login the task blocks on console input, which is why Type reports
            // Interactive in this case.
            if (defaultUser == null) // ask
            {
                Console.Write("==> Please enter login of target user: ");
                targetUserLogin = Console.ReadLine();
            }

            // The login match ignores case, so "Admin" and "admin" pick the same user. The cast to
            // int? makes FirstOrDefault yield null when nothing matches, instead of a real ID of
            // 0. Users with a null login are skipped, and if several match, the first in list
            // order wins.
            int? targetUserID = users.Where(user => user.Login != null && user.Login.Equals(targetUserLogin, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
            // Comparing against default compares against null here, so only an unmatched login is
            // skipped.
            if (targetUserID != default)
            {
                // The where clause matches the key, the old creator and the creation date
                // together, so the update touches only the row this task was built for. It matches
                // nothing if that row changed in the meantime.
                using (SqlCommand command = new SqlCommand($"update dbo.TagAssignment set dbo.TagAssignment.Creator = @NewCreator " +
                   $"where dbo.TagAssignment.TagKey = @TagKey and dbo.TagAssignment.StudyKey = @StudyKey and dbo.TagAssignment.Creator = @Creator and dbo.TagAssignment.CreationDate = @CreationDate",
                   TagAssignment.OriginDatabase))
                {
                    command.Parameters.Add("@NewCreator", SqlDbType.Int).Value = targetUserID;
                    command.Parameters.Add("@TagKey", SqlDbType.Int).Value = TagAssignment.TagKey;
                    command.Parameters.Add("@StudyKey", SqlDbType.Int).Value = TagAssignment.StudyKey;
                    command.Parameters.Add("@Creator", SqlDbType.Int).Value = TagAssignment.Creator;
                    command.Parameters.Add("@CreationDate", SqlDbType.DateTime).Value = TagAssignment.CreationDate;


                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
            }
            else
            {
                Console.WriteLine("==> UNKNOWN user login... Skipping for now.");
            }

            // An unknown login still returns true, so the caller cannot tell a skipped
            // reassignment from a done one.
            return true;
        }

        public override string ToString()
        {
            return $"Assign Tag Assignment between tag with key {TagAssignment.TagKey} and study key {TagAssignment.StudyKey} to another user as creator.";
        }
    }
}
