/*
 * Holds a RAID directory ID, file name and full path together.
 */
namespace ElvaLor.PACS.Tools.Fixup.FixCorruptArchive
{
    public struct ArchiveOrphaned
    {
        public int RaidDirID;
        public string FileName;
        public string FullPath;
    }
}
