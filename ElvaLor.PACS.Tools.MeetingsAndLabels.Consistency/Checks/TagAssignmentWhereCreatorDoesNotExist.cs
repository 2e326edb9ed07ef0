/*
 * Represents a tag assignment whose creator is missing, keeping the assignment only to describe it
 * by its TagKey and StudyKey. The fixes are supplied by the caller and exposed as the same list
 * through Solutions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    internal class TagAssignmentWhereCreatorDoesNotExist : IResolvable
    {
        private readonly TagAssignment tagAssignment;

        public TagAssignmentWhereCreatorDoesNotExist(TagAssignment tagAssignment, List<IExecutable> solutions)
        {
            this.tagAssignment = tagAssignment ?? throw new ArgumentNullException(nameof(tagAssignment));
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
            // An ArgumentException is thrown if no solution has type AutoDelete, so an empty list
            // fails too.
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any()) { throw new ArgumentException("At least one AutoDelete solution is required."); }
        }

        public List<IExecutable> Solutions { get; private set; }
        
        public override string ToString() { return $"Creator of Tag Assignment between tag with key {tagAssignment.TagKey} and study with key {tagAssignment.StudyKey} does not exist."; }
    }
}
