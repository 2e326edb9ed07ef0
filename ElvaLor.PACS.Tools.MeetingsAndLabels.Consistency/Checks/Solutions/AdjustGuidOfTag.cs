/*
 * Fixes a tag group by writing the first tag's GUID into every tag's row, with one parameterized
 * UPDATE per tag on that tag's own connection. Execute and ToString both call Tags.First(), so the
 * list must not be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    class AdjustGuidOfTag : IExecutable
    {
        public AdjustGuidOfTag(List<Tag> tags)
        {
            Tags = tags ?? throw new ArgumentNullException(nameof(tags));
        }

        public List<Tag> Tags { get; }

        public ExecutableType Type => ExecutableType.AutoPreserve;

        public bool Execute()
        {
            Console.WriteLine($"==> Adjusting Guids of {Tags.Count} tags to Guid {Tags.First().Guid.Value} from database {Tags.First().OriginDatabase.DataSource}");
            var query = "update dbo.Tag set dbo.Tag.TagGUID = @Guid where dbo.Tag.TagKey = @tagKey";
            // The GUID is read once from the first tag, so the list order decides which database's
            // value wins. The first tag's row is rewritten with its own value.
            var guid = Tags.First().Guid.Value;
            Tags.ForEach(tag =>
            {
                // The command runs on the tag's existing connection, which must already be open
                // for ExecuteNonQuery to succeed.
                using var cmd = new SqlCommand(query, tag.OriginDatabase) { CommandType = System.Data.CommandType.Text };
                cmd.Parameters.AddWithValue("@Guid", guid);
                cmd.Parameters.AddWithValue("@tagKey", tag.Key);
                cmd.ExecuteNonQuery();
            });
            // Returns true whatever the row counts. If one update throws, the later tags are not
            // updated.
            return true;
        }

        public override string ToString()
        {
            return $"Assign Guid of {Tags.Count} tags to Guid {Tags.First().Guid.Value} from database {Tags.First().OriginDatabase.DataSource}";
        }
    }
}
