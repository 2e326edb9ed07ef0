using System;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// A task that can be used to delete a Tag.
    /// </summary>
    public class DeleteTag : IExecutable
    {
        /// <summary>
        /// The tag to be deleted.
        /// </summary>
        public Tag Tag { get; }

        /// <summary>
        /// Create a DeleteTag instance that can be used to delete a tag.
        /// </summary>
        /// <param name="tag">The tag that should be deleted.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tag"/> must not be null.</exception>
        public DeleteTag(Tag tag)
        {
            // The tag carries its own connection, so the delete always goes to the database it
            // came from.
            this.Tag = tag ?? throw new ArgumentNullException(nameof(tag));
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
        /// Will delete a tag from a given database.
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            // The log names the data source because deletes may run against several databases.
            Console.WriteLine($"==> Deleting Tag with Key {Tag.Key} with name {Tag.TagName} in database {Tag.OriginDatabase.DataSource}");
            // The removal itself is left to RemoveHelper and runs on the tag's own connection.
            RemoveHelper.RemoveFrom(Tag, Tag.OriginDatabase);
            // Returns true whenever RemoveFrom does not throw.
            return true;
        }

        public override string ToString()
        {
            return $"Delete Tag with Key {Tag.Key} with name {Tag.TagName}";
        }
    }
}
