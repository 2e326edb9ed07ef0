/*
 * Represents a tag assignment pointing at a missing study; its only fix is deleting the
 * assignment, and ToString names both keys.
 */
using System;
using System.Collections.Generic;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    internal class TagAssignmentWhereStudyDoesNotExist : IResolvable
    {
        private readonly TagAssignment tagAssignment;

        public TagAssignmentWhereStudyDoesNotExist(TagAssignment tagAssignment)
        {
            this.tagAssignment = tagAssignment ?? throw new ArgumentNullException(nameof(tagAssignment));
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new list with a new DeleteTagAssignment rather
        /// than returning a stored one.
        /// </summary>
        public List<IExecutable> Solutions => new List<IExecutable> { new DeleteTagAssignment(tagAssignment) };

        
        public override string ToString() { return $"Tag Assignment between tag with key {tagAssignment.TagKey} and study with key {tagAssignment.StudyKey} refers to a non existing study."; }
    }
}
