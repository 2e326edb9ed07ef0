using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// Flags tag assignments whose StudyKey has no entry in StudyKeysToUIDs; it needs no
    /// configuration because deletion is the only fix.
    /// </summary>
    public class CheckForTagAssignmentWhereStudyDoesNotExist : ISingleSiteCheckable
    {
        public string Name { get { return "Tag Assignments where Study does not exist"; } }

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null) { throw new ArgumentNullException(nameof(dataToCheck)); }
            // The lookup is by key only, so a study counts as present as soon as its key is in the
            // map.
            return dataToCheck.TagAssignments.Where(tagAssignment => !dataToCheck.StudyKeysToUIDs.ContainsKey(tagAssignment.StudyKey)).
                Select(tagAssignment => new TagAssignmentWhereStudyDoesNotExist(tagAssignment)).ToList<IResolvable>();
        }
    }
}
