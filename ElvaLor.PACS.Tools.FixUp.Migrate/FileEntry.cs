namespace ElvaLor.PACS.Tools.FixUp.Migrate
{
    /// <summary>
    /// One file to move; Copied is never set by the code shown.
    /// </summary>
    class FileEntry
    {
        public long Key;
        public int SourceVolumeID;
        public string FileName;
        public bool Copied;
    }
}
