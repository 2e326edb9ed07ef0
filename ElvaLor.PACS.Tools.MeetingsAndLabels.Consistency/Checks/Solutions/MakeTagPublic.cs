/*
 * Sets the UserID column of one Tag row, found by its key, to null in the database the tag was
 * read from. The tag row is updated, not deleted, without asking the user.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    public class MakeTagPublic : IExecutable
    {
        public Tag Tag { get; }
        public MakeTagPublic(Tag tag)
        {
            this.Tag = tag ?? throw new ArgumentNullException(nameof(tag));
        }

        /// <summary>
        /// AutoPreserve because the tag row and its data survive and only UserID is cleared.
        /// </summary>
        public ExecutableType Type { get { return ExecutableType.AutoPreserve; } }


        public bool Execute()
        {
            Console.WriteLine("==> Making Tag public.");

            // The command runs on Tag.OriginDatabase, which must already be open. A key with no
            // matching row changes nothing.
            using (SqlCommand command = new SqlCommand($@"update dbo.Tag set dbo.Tag.UserID = null where dbo.Tag.TagKey = @tagKey", Tag.OriginDatabase))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@tagKey", Tag.Key);
                command.ExecuteNonQuery();
            }

            // Returns true even when no rows matched. A failing query throws instead.
            return true;
        }

        public override string ToString()
        {
            return $"Make Tag with Key {Tag.Key} Public";
        }
    }
}
