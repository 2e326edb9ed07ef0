/*
 * Holds one orphaned tag with the fixes offered for it; ToString names the tag and its key for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    internal class OrphanedTag : IResolvable
    {
        private readonly Tag tag;

        public OrphanedTag(Tag tag, List<IExecutable> solutions)
        {
            this.tag = tag ?? throw new ArgumentNullException(nameof(tag));
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
            // Construction fails with ArgumentException when no solution has type AutoDelete, and
            // with ArgumentNullException when the tag or the list is null.
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any()) { throw new ArgumentException("At least one AutoDelete solution is required."); }
        }

        public List<IExecutable> Solutions { get; private set; }

        public override string ToString() { return $"Tag with name {tag.TagName} and TagKey {tag.Key} is orphaned."; }
    }
}
