using System.Collections.Generic;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// An interface all checks that could be possible in a singlesite scenario.
    /// </summary>
    public interface ISingleSiteCheckable
    {
        /// <summary>
        /// The name of the check.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Will perform the check on the given data and return a list of resolvable results, i.a. ConsistencyCheckResult.
        /// </summary>
        List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck);
    }
}
