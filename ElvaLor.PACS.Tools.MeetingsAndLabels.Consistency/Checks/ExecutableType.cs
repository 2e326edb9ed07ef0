namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// Can be used to indicate the type of an executable/task.
    /// <para><see cref="AutoDelete"/>: Indicates that the task will perform deletion. For example removing a duplicate. Can be performed automatically.</para>
    /// <para><see cref="AutoPreserve"/>: Indicates that the task will remove duplicates, for example a merge of two records. Can be performed automatically.</para>
    /// <para><see cref="Interactive"/>: Indicates that the task needs to pause at some point to query some input. Cannot be performed automatically.</para>
    /// </summary>
    public enum ExecutableType
    {
        /// <summary>
        /// Indicates that the task will perform deletion. For example removing a duplicate. Can be performed automatically.
        /// </summary>
        AutoDelete,

        /// <summary>
        /// Indicates that the task will remove duplicates, for example a merge of two records. Can be performed automatically.
        /// </summary>
        AutoPreserve,

        /// <summary>
        /// Indicates that the task needs to pause at some point to query some input. Cannot be performed automatically.
        /// </summary>
        Interactive
    }
}
