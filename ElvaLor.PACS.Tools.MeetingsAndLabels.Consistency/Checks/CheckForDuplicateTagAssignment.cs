/*
 * Finds tag assignments that occur more than once for the same tag and study, and reports each
 * such group as a problem to resolve. PerformCheck groups the rows by their (TagKey, StudyKey)
 * pair and keeps only groups of two or more. Each kept group is wrapped in a
 * DuplicateTagAssignment, which offers one DeleteTagAssignment per row as its solutions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForDuplicateTagAssignment : ISingleSiteCheckable
    {
        public string Name => "Duplicate Tag Assignments";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null)
                throw new ArgumentNullException("dataToCheck");

            return dataToCheck.TagAssignments
                .Aggregate(new Dictionary<Tuple<int, int>, List<TagAssignment>>(), (prod, next) =>
                {
                    Tuple<int, int> key = new Tuple<int, int>(next.TagKey, next.StudyKey);

                    if (!prod.ContainsKey(key))
                    {
                        prod[key] = new List<TagAssignment>();
                    }

                    prod[key].Add(next);
                    return prod;
                }).Select(e => e.Value)
                .Where(e => e.Count > 1)
                .Select(e => new DuplicateTagAssignment(e))
                .ToList<IResolvable>();
        }
    }

    class DuplicateTagAssignment : IResolvable
    {
        private readonly List<TagAssignment> tagAssignments;

        public DuplicateTagAssignment(List<TagAssignment> tagAssignments)
        {
            this.tagAssignments = tagAssignments ?? throw new ArgumentNullException("tagAssignments");

            if (tagAssignments.Count < 2)
            {
                throw new ArgumentException("The list must contain at least 2 tag assignments");
            }
        }

        public List<IExecutable> Solutions
        {
            get
            {
                // A new list is built on every read, with one delete for each copy, so any of the
                // copies can be the one removed.
                return tagAssignments.Select
                    (ta => new DeleteTagAssignment(ta)).ToList<IExecutable>();
            }
        }

        public override string ToString()
        {
            // First() cannot fail because the constructor rejects lists with fewer than two items.
            // When PerformCheck builds the group, every row shares the key pair, so the first row
            // stands for all of them.
            return String.Format("Tag Assignment between tag with key {0} and study with key {1} is {2} times in the database.", tagAssignments.First().TagKey, tagAssignments.First().StudyKey, tagAssignments.Count);
        }
    }
}
