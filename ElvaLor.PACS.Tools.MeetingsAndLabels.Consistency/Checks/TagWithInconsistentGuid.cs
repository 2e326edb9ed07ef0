/*
 * Reports a group of same-named tags whose GUIDs differ across databases. It offers as fixes one
 * DeleteTag per tag plus a single AdjustGuidOfTag for the whole group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    class TagWithInconsistentGuid : IResolvable
    {
        private readonly List<Tag> tags;

        public TagWithInconsistentGuid(List<Tag> tags)
        {
            this.tags = tags ?? throw new ArgumentNullException("tags");
        }

        /// <summary>
        /// The list is rebuilt on every read, creating new executable objects each time. The adjust
        /// option comes last and uses the first tag's GUID.
        /// </summary>
        public List<IExecutable> Solutions => tags.Select(tag => new DeleteTag(tag)).Concat(
            new List<IExecutable> { new AdjustGuidOfTag(tags) }).ToList();

        public override string ToString()
        {
            return string.Format("There are {0} tags with inconsistent GUIDS.", tags.Count);
        }
    }
}
