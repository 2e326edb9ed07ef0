namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// The interface of Objects, that are solutions for found conflicts.
    /// </summary>
    public interface IExecutable
    {
        /// <summary>
        /// Indicates the type of the executable.
        /// <para><see cref="ExecutableType.AutoDelete"/>: Indicates that the task will perform deletion. For example removing a duplicate. Can be performed automatically.</para>
        /// <para><see cref="ExecutableType.AutoPreserve"/>: Indicates that the task will remove duplicates, for example a merge of two records. Can be performed automatically.</para>
        /// <para><see cref="ExecutableType.Interactive"/>: Indicates that the task needs to pause at some point to query some input. Cannot be performed automatically.</para>
        /// </summary>
        ExecutableType Type { get; }

        /// <summary>
        /// Executes the solution.
        /// </summary>
        /// <returns><code>true</code> if the execution has been without exceptions or errors. Otherwise <code>false</code>.</returns>
        bool Execute();
    }
}
