namespace ElvaLor.PACS.Tools.FixUp.CheckArchive
{
  #region Data Structures
  /// <summary>
  /// The size and checksum recorded in the database for one archive locator.
  /// </summary>
  struct DBEntry
  {
    public long  ArchiveLocator;
    public int   FileSizeInByte;
    public uint  CheckSum;
    public bool  Defect;
  }

  /// <summary>
  /// The length and creation time of a file as found on disk.
  /// </summary>
  struct FileEntry
  {
    public string FileName;
    public long   Length;
    public long   CreationTime;
  }

  struct CRCEntry
  {
    public string   FileName;
    public long     Length;
    public long     ArchiveLocator;
    public uint     CheckSum;
  }
  #endregion
}
