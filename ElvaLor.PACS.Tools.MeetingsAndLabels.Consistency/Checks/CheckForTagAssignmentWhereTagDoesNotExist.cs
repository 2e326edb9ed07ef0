/*
 * Finds tag assignments whose TagKey matches no tag in the same data set. Each orphan is wrapped
 * as a problem whose only offered fix deletes that assignment. PerformCheck builds a lookup of
 * existing tag keys, filters TagAssignments against it and returns one
 * TagAssignmentWhereTagDoesNotExist per orphan. An empty list means none were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForTagAssignmentWhereTagDoesNotExist : ISingleSiteCheckable
    {
        public string Name => "Tag Assignments where Tag does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct is needed because ToDictionary throws on a repeated key. The dictionary
            // serves only as a fast set of keys.
            var tagKeys = dataToCheck.Tags
                .Select(tag => tag.Key)
                .Distinct()
                .ToDictionary(e => e, e => e);

            // With tag keys A and B, for example, assignments pointing at A and at C yield one
            // problem, the one for C.
            return dataToCheck.TagAssignments
                .Where(tagAssignment => !tagKeys.ContainsKey(tagAssignment.TagKey))
                .Select(tagAssignment => new TagAssignmentWhereTagDoesNotExist(tagAssignment))
                .ToList<IResolvable>();
        }
    }

    internal class TagAssignmentWhereTagDoesNotExist : IResolvable
    {
        private readonly TagAssignment tagAssignment;

        public TagAssignmentWhereTagDoesNotExist(TagAssignment tagAssignment)
        {
            this.tagAssignment = tagAssignment ?? throw new ArgumentNullException(nameof(tagAssignment));
        }

        public List<IExecutable> Solutions
        {
            // Each read builds a new list holding a new DeleteTagAssignment.
            get { return new List<IExecutable> { new DeleteTagAssignment(tagAssignment) }; }
        }

        public override string ToString()
        {
            return $"Tag Assignment between tag with key {tagAssignment.TagKey} and study with key {tagAssignment.StudyKey} refers to a non existing tag.";
        }
    }
}
