using System;
using interop.cmpDWDicomMCLib;

namespace MilaRen.DicomWeb.cmpDWTagRW
{
    /// <summary>
    /// Wraps one toolkit reader object that holds the open file or message, the tag iteration
    /// position and the current sequence. Every tag call acts on that shared state, so an instance
    /// serves one document at a time.
    /// </summary>
    public class DWTagRW : IDWTagRWEx
    {
        /// <summary>
        /// Created by the first Open or OpenMessage and reused by later opens. It is set back to
        /// null only by Dispose.
        /// </summary>
        private ICDWDicomRead TagReader;
        private bool m_bDisposed;
        /// <summary>
        /// Remembered so that Close(true) and SaveAs can refuse to write a file that was read only
        /// up to the pixel data.
        /// </summary>
        private bool m_bReadUpToPixelOnly;
        /// <summary>
        /// Updated only in the failure paths of Open, OpenMessage, Close and SaveAs, so it holds
        /// the status of the last such failure. GetStatus reads the reader's current status
        /// instead.
        /// </summary>
        private MC_STATUS m_McStatus;
        public MC_STATUS McStatus
        {
            get { return m_McStatus; }
        }
        /// <summary>
        /// -1 means no id has been set.
        /// </summary>
        private int m_MergeAppId = -1;
        public DWTagRW()
        {
            m_bDisposed = false;
            m_MergeAppId = -1;
            m_bReadUpToPixelOnly = false;
        }

        ~DWTagRW()
        {
        }
        /// <summary>
        /// Used only when the reader is created. Setting it after the first open does not change
        /// the existing reader.
        /// </summary>
        public int MergeAppID
        {
            set
            {
                m_MergeAppId = value;
            }
        }
        #region IDWTagRWEx Members
        /// <summary>
        /// Opens a file
        /// </summary>
        /// <param name="file">Fully qualified path of the DICOM PS3.10 file</param>
        /// <returns>Returns True or an Exception is thrown</returns>		
        public bool Open(string file)
        {
            return Open(file, false);
        }

        /// <summary>
        /// Opens a file, optionally reading it only up to the pixel data
        /// </summary>
        /// <param name="file">Fully qualified path of the DICOM PS3.10 file</param>
        /// <param name="readUpToPixelDataOnly">True if only the data up to the pixel data should be read.
        /// A file opened this way cannot be written.</param>
        /// <returns>Returns True or an Exception is thrown</returns>
        public bool Open(string file, bool readUpToPixelDataOnly)
        {
            try
            {
                // Stored before the reader is touched, so a failed open still leaves the write
                // restriction in place for Close and SaveAs.
                m_bReadUpToPixelOnly = readUpToPixelDataOnly;
                if (TagReader == null)
                {
                    TagReader = new CDWDicomReadClass();

                    // Open leaves the reader's own id in place while this is still -1.
                    if (m_MergeAppId != -1)
                    {
                        TagReader.MergeAppId = m_MergeAppId;
                    }

                }

                // Set on every call because the reader may be reused from an earlier open that
                // used the other mode.
                TagReader.ReadUpToPixelsOnly = readUpToPixelDataOnly ? (byte)1 : (byte)0;
                TagReader.Open(file);

            }
            catch
            {
                // The reader's status is read here to explain the failure. The original exception
                // is replaced by one that names the file and the status.
                m_McStatus = (MC_STATUS)TagReader.MCStatus;
                string m = String.Format("Cannot open file {0}. Lookup MCStatus {1} for detailed information.",
                                         file, m_McStatus);
                throw new ApplicationException(m);
            }
            return true;
        }

        /// <summary>
        /// Opens a message
        /// </summary>
        /// <param name="service">Mesage service</param>
        /// <param name="command">Message command</param>
        /// <returns>Returns true or an exception is thrown</returns>
        public bool OpenMessage(string service, int command)
        {
            try
            {
                if (TagReader == null)
                {
                    TagReader = new CDWDicomReadClass();
                    // Unlike Open, the id is passed on even when it is still -1.
                    TagReader.MergeAppId = m_MergeAppId;
                }

                TagReader.OpenMessage(service, command);
            }
            catch
            {
                m_McStatus = (MC_STATUS)TagReader.MCStatus;
                string m = String.Format("Cannot open message. Lookup MCStatus {0} for detailed information.",
                                         m_McStatus);
                throw new ApplicationException(m);
            }
            return true;
        }
        /// <summary>
        /// Closes the open file and optionally writes the file to disk
        /// </summary>
        /// <param name="CommitChanges">True if the file should be written to disk otherwise false</param>
        /// <returns>True or an exception is thrown</returns>
        public bool Close(bool CommitChanges)
        {
            // Checked before the try block, so this exception reaches the caller as it is and
            // McStatus is left unchanged.
            if (CommitChanges && m_bReadUpToPixelOnly)
            {
                throw new ApplicationException("Cannot write file because it was opened with the ReadUpToPixelOnly option. If you want to write the file the option must be false");
            }
            try
            {
                // With nothing ever opened, Close does nothing and returns true.
                if (TagReader != null)
                {
                    TagReader.Close(CommitChanges ? 1 : 0);
                }
            }
            catch
            {
                m_McStatus = (MC_STATUS)TagReader.MCStatus;
                string m = String.Format("Cannot write file. Lookup MCStatus {0} for detailed information.",
                                         m_McStatus);
                throw new ApplicationException(m);
            }
            return true;
        }

        /// <summary>
        /// The default Close function, writes the file
        /// </summary>
        public bool Close()
        {
            // Commits changes. Calling it on a file opened up to the pixel data only throws.
            return Close(true);
        }

        /// <summary>
        /// Saves the content under a new file name. This is useful if you want to convert 
        /// the DICOM PS3.10 file.
        /// </summary>
        /// <param name="filename">Fully qualified file name</param>
        public bool SaveAs(String filename)
        {
            // SaveAs writes the file too, so it has the same restriction as Close(true).
            if (m_bReadUpToPixelOnly)
            {
                throw new ApplicationException("Cannot write file because it was opened with the ReadUpToPixelOnly option. If you want to write the file the option must be false");
            }
            try
            {
                if (TagReader != null)
                {
                    TagReader.SaveAs(filename);
                }
            }
            catch
            {
                m_McStatus = (MC_STATUS)TagReader.MCStatus;
                string m = String.Format("Cannot write {0}. Lookup MCStatus {1} for detailed information.",
                                         filename, m_McStatus);
                throw new ApplicationException(m);
            }
            return true;
        }


        /// <summary>
        /// Creates a new tag.  If the tag already exists, its contents will be erased.
        /// </summary>
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <returns>True if successful otherwise an exception is thrown</returns>
        public bool CreateTag(int group, int element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file/message is open. Call open first");
            }
            TagReader.CreateTag(group, element);
            return true;
        }

        /// <summary>
        /// Retrieves next tag information
        /// </summary>
        /// <param name="group">Tag group number (byref)</param>
        /// <param name="element">Tag element number (byref)</param>
        /// <param name="VR">VR (byref)</param>
        /// <param name="numValues">Number of values in the tag (byref)</param>
        /// <returns>True, or false if there is no further tag</returns>
        public bool GetTags(out int group, out int element, out int VR, out int numValues)
        {
            // Overwritten by the out argument of GetNextTagValue. The reader marks the end of the
            // tags with -1 rather than a flag.
            numValues = 0;
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first.");

            }
            // Each call moves the reader's cursor forward, so the same enumeration cannot be run
            // twice in parallel on one instance.
            TagReader.GetNextTag(out group, out element, out VR, out numValues);

            return numValues != -1;
        }

        /// <summary>
        /// Retrieves tag information for a specified tag
        /// </summary>
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <param name="VR">VR (byref)</param>
        /// <param name="numValues">Number of values in the tag</param>
        /// <returns>True if the tag was found</returns>
        public bool GetTagInfo(int group, int element, out int VR, out int numValues)
        {
            numValues = 0;
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first.");

            }
            // The reader reports 1 for found. Any other value is treated as not found.
            int found = 0;
            TagReader.GetTagInfo(group, element, out found, out VR, out numValues);

            return found == 1;

        }

        /// <summary>
        /// Retrieves tag information for the private tag specified by creator and by 
        /// tag and element number
        /// </summary>
        /// <param name="creator">Private string or private identification code</param>
        /// <param name="group">Private group number</param>
        /// <param name="element">Private element number</param>
        /// <returns>True if the tag was found</returns>

        public bool GetPrivateTagInfo(string creator, ushort group, byte element, 
            out int VR, out int numValues)
        {
            numValues = 0;
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first.");

            }
            int found = 0;
            TagReader.GetPrivateTagInfo(creator, group, element, 
                out found, out VR, out numValues);

            return found == 1;

        }

        /// <summary>
        /// Retrieves first value of specified tag
        /// </summary>
        /// <param name="group">Dicom tag group number</param>
        /// <param name="element">Dicom tag element number</param>
        /// <returns>Value of the tag</returns>
        public string GetFirstTagValue(int group, int element, out bool bFound)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            // Starts at -1 so that anything other than an explicit 1 from the reader means not
            // found.
            int found = -1;

            string retVal = TagReader.GetFirstTagValue(group, element, out found);
            bFound = (found == 1);
            return retVal;

        }

        /// <summary>
        /// Same as GetFirstTagValue, but looks up the tag by creator, group and element byte.
        /// </summary>
        public string GetFirstPrivateTagValue(string creator, ushort group, 
            byte element, out bool bFound)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            int found = -1;

            string retVal = TagReader.GetFirstPrivateTagValue(
                creator, group, element, out found);
            bFound = (found == 1);
            return retVal;

        }

        /// <summary>
        /// Passes the value through as text and reports the size the reader gives for it.
        /// </summary>
        public string GetUnknownValue(string creator, ushort group, byte element, 
            out int valueSize)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }

            int size = -1;
            string retVal = TagReader.GetUnknownValue(creator, group, element,
                                                      out size);
            // The size comes straight from the reader. Its -1 starting value is only used if the
            // reader leaves it unchanged.
            valueSize = size;
            return retVal;
        }


        /// <summary>
        /// Retrieves the first value of a specified tag
        /// </summary>
        /// <param name="group">Dicom tag group number</param>
        /// <param name="element">Dicom tag element number</param>
        /// <returns>First value of the specified tag</returns>
        public string GetFirstTagValue(int group, int element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open");
            }
            int found = -1;

            string retVal = TagReader.GetFirstTagValue(group, element, out found);
            // This overload throws when the tag is missing. The overload with bFound returns the
            // reader's string and lets the caller decide.
            if (found != 1)
            {
                string m =
                    String.Format("Tag {0:x0000},{1:x0000} not found", group, element);
                throw new ApplicationException(m);
            }
            return retVal;

        }

        /// <summary>
        /// Retrieves the next value of a specified tag (when a tag has multiple values)
        /// </summary>
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <returns>Tag value or null</returns>
        public string GetNextTagValue(int group, int element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            // Each call advances the reader's value position for this tag.
            return TagReader.GetNextTagValue(group, element);
        }

        /// <summary>
        /// Sets the value representation of a private tag. By default new private
        /// tags are created with VR OB OW UN OW OB. 
        /// Note: replace VR requires that the content of the tag is valid for the 
        /// new VR. Otherwise the tag will be empty.
        /// </summary>
        /// <param name="creator">Private string or private identifcation code</param>
        /// <param name="group">Private group number</param>
        /// <param name="element">Private element number</param>
        /// <param name="VR">Value representation</param>
        public bool SetPrivateTagVR(string creator, ushort group, 
            byte element, MC_VR VR)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            return TagReader.SetPrivateTagVR(creator, group, element,
                                  (int)VR) != 0;
        }
        /// <summary>
        /// Sets the first value of a tag. If the first value does not exist a 
        /// new value is created. All other values are deleted.
        /// </summary>
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <param name="value">New tag value</param>
        /// <returns>True or an exception is thrown</returns>
        public bool SetFirstTagValue(int group, int element, string value)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            TagReader.SetFirstTagValue(group, element, value);
            return true;
        }

        /// <summary>
        /// Splits a packed 32-bit tag into group and element, for example 0x00100020 gives group
        /// 0x0010 and element 0x0020.
        /// </summary>
        public bool SetFirstTagValue(uint tag, string value)
        {
            // The ushort casts keep each half within 0 to 65535 before they are widened back to
            // int.
            return SetFirstTagValue((ushort)(tag >> 16), 
                                    (ushort)(tag & 0xffff), value);
        }

        /// <summary>
        /// Adds a new tag value at the end of the value list. If the tag does not
        /// exist a new tag is created.
        /// </summary>
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <param name="value">New tag value</param>
        /// <returns>True or an exception is thrown</returns>
        public bool SetNextTagValue(int group, int element, string value)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            TagReader.SetNextTagValue(group, element, value);
            return true;
        }

        /// <summary>
        /// Same packing as SetFirstTagValue(uint tag, string value).
        /// </summary>
        public bool SetNextTagValue(uint tag, string value)
        {
            return SetNextTagValue((ushort)(tag >> 16), 
                                   (ushort)(tag & 0xffff), value);
        }

        /// <summary>
        /// Sets tags from (firstgroup, firstelement) to (lastgroup, lastelement)
        /// to empty
        /// </summary>
        /// <param name="firstgroup">Group number of first tag to set to empty</param>
        /// <param name="firstelement">Element number of the first tag to set to empty</param>
        /// <param name="lastgroup">Group number of the last tag to set to empty</param>
        /// <param name="lastelement">Element number of the last tag to set to empty</param>
        public bool DeleteTags(int firstgroup, int firstelement, int lastgroup, int lastelement)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            TagReader.DeleteTags(firstgroup, firstelement, lastgroup, lastelement);
            return true;
        }



        /// <summary>
        /// Opens a sequence. All tag functions apply to items in the sequence until
        /// next tag is called.
        /// </summary>
        /// <param name="group">Sequence tag group number</param>
        /// <param name="element">Sequence tag element number</param>
        public bool OpenSequence(int group, int element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");

            }
            // The reader reports 1 when the sequence was opened.
            return (TagReader.OpenSequence(group, element) == 1);
        }

        /// <summary>
        /// Iterates the sequence. Functions now apply to items in the next sequence item
        /// </summary>
        /// <param name="group">Sequence tag group number</param>
        /// <param name="element">Sequence tag element number</param>
        public bool NextSequence(int group, int element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");

            }
            // The reader reports 1 when there was a further item to move to.
            return (TagReader.NextSequence(group, element) == 1);
        }

        /// <summary>
        /// Closes the sequence. Next tag calls apply to the main part of the loaded 
        /// PS3.10 file.
        /// </summary>
        public bool CloseSequence()
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");

            }
            // Afterwards, tag calls act on the top level of the document again.
            TagReader.CloseSequence();
            return true;

        }

        #endregion //IDWTagRWEx


        #region IDisposable Members

        /// <summary>
        /// Locked and guarded by m_bDisposed so that a second call does nothing. It commits any
        /// changes through Close(true), or closes without writing a file opened with the
        /// ReadUpToPixelOnly option, before the toolkit library is closed.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {

                if (!m_bDisposed)
                {
                    Close(!m_bReadUpToPixelOnly);
                    if (TagReader != null)
                    {
                        TagReader.CloseMergeLibrary();
                    }
                    // After this, methods that need a reader throw "No file is open". Open would
                    // create a new reader.
                    TagReader = null;
                    m_bDisposed = true;
                }
            }
        }

        #endregion

        #region IDWTagRWEx Members


        /// <summary>
        /// Creates a new private tag. A private tag is a tags whose group
        /// number is odd and whose element number is greater than 0x0010.
        /// Private tags may have one of 2 representations:
        /// <list type="number">
        /// <item>
        /// <description>
        /// The reservation of a block of private elements within a private group
        /// for a specific vendor. The reservation is represented by an element
        /// with a standard VR (LO) in that group whose value (eg the creator string)
        /// identifies the owner of the subsequent private elements.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Private identification code. An appropriate Registration Authority may
        /// be used to assign a range of Element Number values. The values of the
        /// Prviate Identification Code are inserted by in place of the "Creator
        /// ID".
        /// </description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="creator">Creator ID or Private Identification code</param>
        /// <param name="group">The private group number</param>
        /// <param name="element">The private element number. An exception will be
        /// thrown if the element number is smaller than 0x0010</param>
        /// <param name="VR">Value respresentation. An exception will be thrown if
        /// the VR is unsupported</param>
        public bool CreatePrivateTag(string creator, int group, byte element, MC_VR VR)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            // Convert.ToUInt16 throws OverflowException for a group below 0 or above 0xFFFF,
            // before the reader is called.
            TagReader.CreatePrivateTag(creator, Convert.ToUInt16(group), element, (int)VR);
            return true;
        }

        /// <summary>
        /// Only the low byte of the element is kept. For example 0x00291010 gives group 0x0029 and
        /// element 0x10, because the private block byte is dropped.
        /// </summary>
        public bool CreatePrivateTag(string creator, uint tag, MC_VR VR)
        {
            // The group is the top 16 bits of the unsigned tag, so it always fits the later ushort
            // conversion.
            return CreatePrivateTag(creator, (int)(tag >> 16),
                                    (byte)(tag & 0xff), VR);
        }

        /// <summary>
        /// Deletes a private tag. This will delete the tag contents but not the creator
        /// tag.
        /// </summary>
        /// <param name="creator">Private string or identification code</param>
        /// <param name="group">Private group number</param>
        /// <param name="element">Private element number</param>
        public bool DeletePrivateTag(string creator, int group, byte element)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            TagReader.DeletePrivateTag(creator, Convert.ToUInt16(group), element);
            return true;

        }

        /// <summary>
        /// Same split as CreatePrivateTag(uint), but done on a signed int.
        /// </summary>
        public bool DeletePrivateTag(string creator, int tag)
        {
            return DeletePrivateTag(creator, tag >> 16, (byte)(tag & 0xff));
        }

        /// <summary>
        /// Deletes all private tags in the group and removes the creator string.
        /// </summary>
        /// <param name="creator">Private string or identification code</param>
        /// <param name="group">Private group number</param>
        public bool DeletePrivateTags(string creator, int group)
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No file is open. Call open first");
            }
            // Removes the creator entry as well, unlike DeletePrivateTag.
            TagReader.DeletePrivateTags(creator, Convert.ToUInt16(group));
            return true;
        }
        /// <summary>
        /// Sets the first values of a private tag. If the tag does not exist 
        /// it is created.
        /// </summary>
        /// <param name="creator">Private string or identification code</param>
        /// <param name="group">Private group number</param>
        /// <param name="element">Private element number</param>
        /// <param name="value">Tag value</param>
        public bool SetFirstPrivateTagValue(string creator, int group, byte element, string value)
        {
            // Convert.ToUInt16 throws OverflowException for a group outside 0 to 0xFFFF.
            TagReader.SetFirstPrivateTagValue(creator, Convert.ToUInt16(group), element, value);
            return true;
        }

        /// <summary>
        /// Only the low byte of the element is passed, as in CreatePrivateTag(uint).
        /// </summary>
        public bool SetFirstPrivateTagValue(string creator, uint tag, string value)
        {
            return SetFirstPrivateTagValue(creator, (int)(tag >> 16),
                                            (byte)(tag & 0xff), value);
        }

        /// <summary>
        /// Adds a new tag value at the end of the value list. If the tag does not
        /// exist a new tag is created.
        /// </summary>
        /// <param name="creator">Private string or identification code</param>		
        /// <param name="group">Tag group number</param>
        /// <param name="element">Tag element number</param>
        /// <param name="value">New tag value</param>
        /// <returns>True or an exception is thrown</returns>
        public bool SetNextPrivateTagValue(string creator, int group, byte element, string value)
        {

            throw new NotImplementedException("Must be implemented in cmpDWDicomMC first");
        }

        public bool SetNextPrivateTagValue(string creator, uint tag, string value)
        {
            return SetNextPrivateTagValue(creator, (int)(tag >> 16),
                                          (byte)(tag & 0xff), value);
        }
        public int GetStatus()
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No message/file is open. Call open first");
            }
            // Returns the reader's live status, which may be newer than the McStatus property.
            return TagReader.MCStatus;
        }

        public string GetStatusText()
        {
            if (TagReader == null)
            {
                throw new ApplicationException("No message/file is open. Call open first");
            }
            return TagReader.MCStatusText;


        }
        #endregion
    }
}
