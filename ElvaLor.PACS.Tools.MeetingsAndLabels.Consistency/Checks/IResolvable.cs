using System.Collections.Generic;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// An interface for Objects wich can be resolved/solved with the solutions provided in, i.e. ConsistencyCheckResult.
    /// </summary>
    public interface IResolvable
    {
        /// <summary>
        /// A list of solutions given for this Objects conflict.
        /// </summary>
        List<IExecutable> Solutions { get; }

    }
}
