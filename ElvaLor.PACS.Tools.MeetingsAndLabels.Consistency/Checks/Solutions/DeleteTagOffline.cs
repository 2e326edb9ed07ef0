using System;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that deletes one tag offline row through RemoveHelper, without any prompt.
    /// </summary>
    public class DeleteTagOffline : IExecutable
    {
        /// <summary>
        /// The tag offline to be deleted.
        /// </summary>
        public TagOffline TagOffline { get; }

        public DeleteTagOffline(TagOffline tagOffline)
        {
            // Null is rejected up front; Execute reads the connection from this object.
            this.TagOffline = tagOffline ?? throw new ArgumentNullException(nameof(tagOffline));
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
        /// Will delete a tag offline from a given database.
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            // The log shows tag, study UID, creator and date, so the deleted row can be
            // identified.
            Console.WriteLine($"==> Deleting Tag Offline between Tag with Key {TagOffline.TagKey} and study UID {TagOffline.StudyInstanceUID} created by user {TagOffline.Creator} at {TagOffline.CreationDate}");
            // The row is removed from the database it was loaded from.
            RemoveHelper.RemoveFrom(TagOffline, TagOffline.OriginDatabase);
            return true;
        }

        public override string ToString()
        {
            return $"Delete Offline Tag Assignment between Tag with Key {TagOffline.TagKey} and study UID {TagOffline.StudyInstanceUID} created by user {TagOffline.Creator} at {TagOffline.CreationDate}";
        }
    }
}
