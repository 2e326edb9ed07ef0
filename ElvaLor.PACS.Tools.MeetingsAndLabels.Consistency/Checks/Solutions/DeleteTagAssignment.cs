using System;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that deletes one tag assignment row through RemoveHelper, without any prompt.
    /// </summary>
    public class DeleteTagAssignment : IExecutable
    {
        /// <summary>
        /// The tag assignment to be deleted.
        /// </summary>
        public TagAssignment TagAssignment { get; }

        public DeleteTagAssignment(TagAssignment tagAssignment)
        {
            // A null assignment is rejected here so Execute never has to check it.
            this.TagAssignment = tagAssignment ?? throw new ArgumentNullException(nameof(tagAssignment));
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
        /// Will delete a Tag Assignment from a given database.
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            // The log shows key, study, creator and creation date, so the row that was removed can
            // be identified afterwards.
            Console.WriteLine($"==> Deleting Tag Assignment between Tag with Key {TagAssignment.TagKey} and study key {TagAssignment.StudyKey} created by user {TagAssignment.Creator} at {TagAssignment.CreationDate}");
            // The delete goes to the connection the assignment was loaded from.
            RemoveHelper.RemoveFrom(TagAssignment, TagAssignment.OriginDatabase);
            return true;
        }

        public override string ToString()
        {
            return $"Delete Tag Assignment between Tag with Key {TagAssignment.TagKey} and study key {TagAssignment.StudyKey} created by user {TagAssignment.Creator} at {TagAssignment.CreationDate}";
        }
    }
}
