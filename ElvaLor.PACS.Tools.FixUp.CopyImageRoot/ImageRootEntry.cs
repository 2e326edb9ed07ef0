using System;

namespace ElvaLor.PACS.Tools.FixUp.CopyImageRoot
{
    /// <summary>
    /// A row in the Set* table.
    /// </summary>
    class ImageRootEntry
    {
        public long SOPInstanceKey;
        public int SourceVolumeID;
        public string FileName;
        public DateTime TimeStamp;
        public bool Copied;
        /// <summary>
        /// Size is stored in whole kilobytes, so it is only approximate.
        /// </summary>
        public int FileSizeKB;
        public bool Level0;
    }
}
