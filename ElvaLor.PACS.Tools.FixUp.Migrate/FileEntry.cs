namespace ElvaLor.PACS.Tools.FixUp.Migrate
{
    /// <summary>
    /// One file to move; Copied is never set.
    /// </summary>
    class FileEntry
    {
        public long Key;
        public int SourceVolumeID;
        public string FileName;
        public bool Copied;
    }
}
