namespace ElvaLor.PACS.Tools.Fixup.FixCorruptArchive
{
    /// <summary>
    /// Data is being checked at various levels.
    /// </summary>
    public enum CheckLevel
    {
        /// <summary>
        /// Checks archive file.
        /// </summary>
        ArchiveFileWithErrors = 0,
        /// <summary>
        /// Values run on from 0, so this equals 1.
        /// </summary>
        ArchiveFileNoErrors,
        /// <summary>
        /// Checks online storage file.
        /// </summary>
        OnlineFileWithErrors = 10,
        /// <summary>
        /// These continue from 10 as 11 and 12; inserting a member shifts them.
        /// </summary>
        OnlineFileNoErrors,
        NoOnlineImage,
        /// <summary>
        /// No fixups were applied (dry run)
        /// </summary>
        NotFixed = 20,
        /// <summary>
        /// Fixups were applied
        /// </summary>
        Fixed,
        /// <summary>
        /// Execution value for when more than one fix applies and the comparison result can't be easily identified.
        /// </summary>
        UnusualFixState,
        /// <summary>
        /// Main loop should not be using this value.
        /// </summary>
        Reset = 101
    }
}
