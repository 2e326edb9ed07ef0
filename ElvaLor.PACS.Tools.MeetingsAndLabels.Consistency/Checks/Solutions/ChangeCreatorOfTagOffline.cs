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
    /// A task object to change the creator of a tag offline to another user.
    /// </summary>
    public class ChangeCreatorOfTagOffline : IExecutable
    {
        /// <summary>
        /// The tag offline to be reassigned.
        /// </summary>
        public TagOffline TagOffline { get; }


        /// <summary>
        /// A list of all users (in the given database).
        /// </summary>
        private readonly List<ShortUser> users;


        /// <summary>
        /// The default user that tag offlines should be assigned to.
        /// </summary>
        private readonly string defaultUser;

        /// <summary>
        /// Create a ChangeCreatorOfTagOffline instance that re-assigns tag-study-associations which are only 
        /// offline (not yet online) to another user than the invalid creator.
        /// </summary>
        /// <param name="tagOffline">The tag offline to be reassigned.</param>
        /// <param name="users">A list of all users (in a given database).</param>
        /// <param name="defaultUser">THe default user that this tag offline should be move to if existing.</param>
        public ChangeCreatorOfTagOffline(TagOffline tagOffline, List<ShortUser> users, string defaultUser)
        {
            this.TagOffline = tagOffline ?? throw new ArgumentNullException(nameof(tagOffline));
            this.users = users ?? throw new ArgumentNullException(nameof(users));
            this.defaultUser = defaultUser;
        }

        /// <summary>
        /// Interactive if no default user has been set, otherwise performed automatically.
        /// </summary>
        public ExecutableType Type
        {
            get
            {
                return defaultUser != null ? ExecutableType.AutoPreserve : ExecutableType.Interactive;
            }
        }


        /// <summary>
        /// Will assign the tag offline to the default user specified in the constructor of this object or, if none has been set, to the user whose login is entered at the console.
        /// <para>Will not move the tag offline if the user cannot be found in the list of users.</para>
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            // Tag offline rows name the study by its instance UID, not by a numeric study key as
            // tag assignments do.
            Console.WriteLine($"==> Assigning Tag offline between tag with key {TagOffline.TagKey} and study {TagOffline.StudyInstanceUID} to another user as creator.");
            // A null default login makes the task prompt at the console; any non-null value, even
            // an empty one, is used as it stands.
            string targetUserLogin = defaultUser;
            if (defaultUser == null) // ask
            {
                Console.Write("==> Please enter login of target user: ");
                targetUserLogin = Console.ReadLine();
            }


            // A null user entry or a null login is skipped before the comparison, which ignores
            // case. The cast to int? lets a missing match come back as null rather than 0, and the
            // first matching user in list order wins.
            int? targetUserID = users.Where(user => user != null && user.Login != null && user.Login.Equals(targetUserLogin, StringComparison.InvariantCultureIgnoreCase)).Select(user => (int?)user.UserID).FirstOrDefault();
            // Only a login that was found reaches the update; an unknown one falls through to the
            // skip message.
            if (targetUserID != default)
            {
                // The row is picked by tag key, study UID and the old creator; unlike the tag
                // assignment variant, the creation date is not part of the match.
                using (SqlCommand command = new SqlCommand(@"update dbo.TagOffline set dbo.TagOffline.Creator = @targetUserID where dbo.TagOffline.TagKey = @tagKey and dbo.TagOffline.StudyInstanceUID = @studyUID and dbo.TagOffline.Creator = @creator", TagOffline.OriginDatabase))
                {
                    command.CommandType = CommandType.Text;
                    // Reaching this line means a match was found, so Value cannot throw here.
                    command.Parameters.AddWithValue("@targetUserID", targetUserID.Value);
                    command.Parameters.AddWithValue("@tagKey", TagOffline.TagKey);
                    command.Parameters.AddWithValue("@studyUID", TagOffline.StudyInstanceUID);
                    command.Parameters.AddWithValue("@creator", TagOffline.Creator);

                    command.ExecuteNonQuery();
                }
            }
            else
            {
                Console.WriteLine("==> UNKNOWN user login... Skipping for now.");
            }

            // True is returned even when the login was unknown and nothing changed.
            return true;
        }

        public override string ToString()
        {
            return $"Assign Tag Offline between tag with key {TagOffline.TagKey} and study {TagOffline.StudyInstanceUID} to another user as creator.";
        }
    }
}
