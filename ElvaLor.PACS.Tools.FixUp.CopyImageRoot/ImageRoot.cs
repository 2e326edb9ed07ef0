namespace ElvaLor.PACS.Tools.FixUp.CopyImageRoot
{
    /// <summary>
    /// Describes a database image root directory (see the database table schema definitions for details).
    /// </summary>
    class ImageRoot
    {
        public bool IsCloudVolume;
        public string Folder;
        public string BucketName;

        public string GetPath(string fileName)
        {
            if (IsCloudVolume)
            {
                // Cloud object names always use forward slashes, so backslashes in the stored file
                // name are converted; a name like "a\b.dcm" becomes Folder + "/Level1/a/b.dcm".
                return Folder + "/Level1/" + fileName.Replace('\\', '/');
            }
            else
            {
                // Local paths keep the stored file name unchanged with backslash separators.
                return Folder + "\\Level1\\" + fileName;
            }
        }
    }
}
