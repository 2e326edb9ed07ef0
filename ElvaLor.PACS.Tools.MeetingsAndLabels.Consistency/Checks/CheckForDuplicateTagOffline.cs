/*
 * Finds offline tag rows that repeat the same tag and study UID, and reports each repeated group
 * as a problem to resolve. PerformCheck groups OfflineTagAssignments by (TagKey, StudyInstanceUID)
 * and keeps groups of two or more. Each kept group is wrapped in a DuplicateTagOffline, whose
 * solutions offer one DeleteTagOffline per row, so the user chooses which copies to drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForDuplicateTagOffline: ISingleSiteCheckable
    {
        public string Name => "Duplicate Offline Tag Assignments";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null)
                throw new ArgumentNullException("dataToCheck");

            return dataToCheck.OfflineTagAssignments
                .Aggregate(new Dictionary<Tuple<int, string>, List<TagOffline>>(), (prod, next) =>
                {
                    // The UID is compared with default string equality, which is ordinal and
                    // case-sensitive. So "1.2.3" and "1.2.3 " (with a trailing space) form two
                    // separate groups.
                    Tuple<int, string> key = new Tuple<int, string>(next.TagKey, next.StudyInstanceUID);

                    if (!prod.ContainsKey(key))
                    {
                        prod[key] = new List<TagOffline>();
                    }

                    prod[key].Add(next);
                    return prod;
                }).Select(e => e.Value)
                .Where(e => e.Count > 1)
                .Select(e => new DuplicateTagOffline(e))
                .ToList<IResolvable>();
        }
    }

    class DuplicateTagOffline : IResolvable
    {
        private readonly List<TagOffline> offlineTagAssignments;

        public DuplicateTagOffline(List<TagOffline> offlineTagAssignments)
        {
            this.offlineTagAssignments = offlineTagAssignments ?? throw new ArgumentNullException("offlineTagAssignments");

            if (offlineTagAssignments.Count < 2)
            {
                throw new ArgumentException("The list must contain at least 2 tag assignments");
            }
        }

        public List<IExecutable> Solutions
        {
            get
            {
                // The list is rebuilt on each access, with one delete for each row in the group.
                return offlineTagAssignments.Select
                    (to => new DeleteTagOffline(to)).ToList<IExecutable>();
            }
        }

        public override string ToString()
        {
            // The constructor guarantees at least two rows, so First() is always available. Rows
            // grouped by PerformCheck share their key, so the first row's values describe the
            // whole group.
            return String.Format("Tag Offline between tag with key {0} and study {1} is {2} times in the database.", offlineTagAssignments.First().TagKey, offlineTagAssignments.First().StudyInstanceUID, offlineTagAssignments.Count);
        }
    }

}
