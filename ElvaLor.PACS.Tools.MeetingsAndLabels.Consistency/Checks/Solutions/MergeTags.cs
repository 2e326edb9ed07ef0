using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{

    /// <summary>
    /// A task for merging tags.
    /// <para>This will merge any tag assignment, tag offlines and user shares of these tags into one tag of this list. It is possible to merge multiple tags into one.</para>
    /// </summary>
    public class MergeTags : IExecutable
    {
        /// <summary>
        /// The list of all tags that need to be merged into the first tag in this list.
        /// </summary>
        public List<Tag> Tags;

        /// <summary>
        /// Create a MergeTags instance that performs the merging of multiple tags, which are now essentially duplicates, into the one tag.
        /// Merging is only possible on tags in the same database.
        /// <para>References of tag assignments, tag offlines and user shares to the merged tags are updated accordingly.</para>
        /// </summary>
        /// <param name="tags">A list of at least 2 or more tags that will be merged into the first one in the given list.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tags"/> must not be null.</exception>
        /// <exception cref="ArgumentException"><paramref name="tags"/> must contain at least 2 tags.</exception>
        public MergeTags(List<Tag> tags)
        {
            // Index 0 of the list is kept as the target; every later tag is merged into it and
            // then removed.
            this.Tags = tags ?? throw new ArgumentNullException(nameof(tags));

            // Fewer than two tags means there is nothing to merge, so the list is rejected here.
            if (Tags.Count < 2)
            {
                throw new ArgumentException("A merge requires at least two tags!");
            }
        }

        /// <summary>
        /// This task will automatically be performed without any user interaction.
        /// </summary>
        public ExecutableType Type { get { return ExecutableType.AutoPreserve; } }


        /// <summary>
        /// Merges all but the first tag into the first one.
        /// </summary>
        /// <returns><code>true</code> if the merging has succeeded without any exceptions. <code>false</code> likely cannot occur.</returns>
        public bool Execute()
        {
            // The first tag is the survivor and is never changed or deleted.
            var targetTag = Tags.First();

            // For each source tag, all references move to the target before the tag is removed.
            // The statements are not in one transaction, so a failure leaves earlier sources
            // already merged.
            Tags.Skip(1).ToList().ForEach(tagToMerge =>
            {
                Console.WriteLine($"==> Merging Tag with Key {tagToMerge.Key} into Tag with Key {targetTag.Key}.");

                using (SqlCommand command = new SqlCommand($"update dbo.TagAssignment set dbo.TagAssignment.TagKey = @targetKey where dbo.TagAssignment.TagKey = @sourceKey",
                    tagToMerge.OriginDatabase))
                {
                    command.CommandType = CommandType.Text;

                    command.Parameters.AddWithValue("@targetKey", targetTag.Key);
                    command.Parameters.AddWithValue("@sourceKey", tagToMerge.Key);

                    command.ExecuteNonQuery();
                }

                // The TagOffline update is only run on databases for which
                // ReadHelper.IsPost7_1_14d is true; on others this step is skipped.
                if (ReadHelper.IsPost7_1_14d(tagToMerge.OriginDatabase))
                {
                    using (SqlCommand command = new SqlCommand($"update dbo.TagOffline set dbo.TagOffline.TagKey = @targetKey where dbo.TagOffline.TagKey = @sourceKey",
                        tagToMerge.OriginDatabase))
                    {
                        command.CommandType = CommandType.Text;

                        command.Parameters.AddWithValue("@targetKey", targetTag.Key);
                        command.Parameters.AddWithValue("@sourceKey", tagToMerge.Key);

                        command.ExecuteNonQuery();
                    }
                }

                // KeyType 'T' limits the update to tag shares, so meeting shares with the same
                // numeric key stay untouched.
                using (SqlCommand command = new SqlCommand($"update dbo.UserShare set dbo.UserShare.[Key] = @targetKey where dbo.UserShare.KeyType = 'T' and dbo.UserShare.[Key] = @sourceKey",
                    tagToMerge.OriginDatabase))
                {
                    command.CommandType = CommandType.Text;

                    command.Parameters.AddWithValue("@targetKey", targetTag.Key);
                    command.Parameters.AddWithValue("@sourceKey", tagToMerge.Key);

                    command.ExecuteNonQuery();
                }

                // actually remove this tag
                RemoveHelper.RemoveFrom(tagToMerge, tagToMerge.OriginDatabase);
            });

            return true;
        }

        public override string ToString()
        {
            return $"Merge Tags";
        }
    }
}
