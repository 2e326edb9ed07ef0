using System;
using System.Data;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that detaches a tag from its meeting while keeping the tag.
    /// </summary>
    public class RemoveReferenceToMeeting : IExecutable
    {
        /// <summary>
        /// The tag which has a reference to the Meeting. This reference will be removed by running this solution.
        /// </summary>
        public Tag Tag { get; }

        /// <summary>
        /// Create a RemoveReference instance.
        ///<para>The reference to the Meeting will be removed (null) from the tag given.</para>
        /// </summary>
        /// <param name="tag">The tag with a faulty reference to a meeting.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tag"/> must not be null.</exception>
        public RemoveReferenceToMeeting(Tag tag)
        {
            // The tag supplies both the key and the connection, so null is rejected here.
            this.Tag = tag ?? throw new ArgumentNullException(nameof(tag));
        }

        /// <summary>
        /// This task will automatically be performed without any user interaction.
        /// </summary>
        public ExecutableType Type { get { return ExecutableType.AutoPreserve; } }


        /// <summary>
        /// The actual executing code.
        /// </summary>
        public bool Execute()
        {
            Console.WriteLine($"==> Removing referenced meeting from tag with key {Tag.Key} and name {Tag.TagName}.");

            // Setting MeetingKey to null removes the link; the tag and the meeting row itself are
            // left as they are.
            using (SqlCommand command = new SqlCommand($@"update dbo.Tag set dbo.Tag.MeetingKey = null where dbo.Tag.TagKey = @tagKey",
   Tag.OriginDatabase))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@tagKey", Tag.Key);
                command.ExecuteNonQuery();
            }


            // True is returned even when no row matched the tag key.
            return true;
        }

        public override string ToString()
        {
            return $"Remove reference to Meeting from Tag with key {Tag.Key} and name {Tag.TagName}.";
        }
    }
}
