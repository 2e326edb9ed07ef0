// Stand-in for the DICOM toolkit COM component interop.cmpDWDicomMCLib (see README): the reader
// object DWTagRW drives, over DicomFile. Failures set MCStatus to a toolkit status code and throw,
// as the COM object's failed calls do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace interop.cmpDWDicomMCLib
{
    public interface ICDWDicomRead
    {
        int MergeAppId { get; set; }
        byte ReadUpToPixelsOnly { get; set; }
        int MCStatus { get; }
        string MCStatusText { get; }
        void Open(string file);
        void OpenMessage(string service, int command);
        void Close(int commit);
        void SaveAs(string fileName);
        void CreateTag(int group, int element);
        void GetNextTag(out int group, out int element, out int VR, out int numValues);
        void GetTagInfo(int group, int element, out int found, out int VR, out int numValues);
        void GetPrivateTagInfo(string creator, ushort group, byte element, out int found, out int VR, out int numValues);
        string GetFirstTagValue(int group, int element, out int found);
        string GetNextTagValue(int group, int element);
        string GetFirstPrivateTagValue(string creator, ushort group, byte element, out int found);
        string GetUnknownValue(string creator, ushort group, byte element, out int size);
        int SetPrivateTagVR(string creator, ushort group, byte element, int VR);
        void SetFirstTagValue(int group, int element, string value);
        void SetNextTagValue(int group, int element, string value);
        void DeleteTags(int firstGroup, int firstElement, int lastGroup, int lastElement);
        int OpenSequence(int group, int element);
        int NextSequence(int group, int element);
        void CloseSequence();
        void CloseMergeLibrary();
        void CreatePrivateTag(string creator, ushort group, byte element, int VR);
        void DeletePrivateTag(string creator, ushort group, byte element);
        void DeletePrivateTags(string creator, ushort group);
        void SetFirstPrivateTagValue(string creator, ushort group, byte element, string value);
    }

    public class CDWDicomReadClass : ICDWDicomRead
    {
        const int NormalCompletion = 1, InvalidFile = 4114, NotFound = 4067, NoMoreValues = 4063, NoMoreAttributes = 4062,
            TagAlreadyExists = 4079, NoFileSystem = 4058, InvalidPrivateCode = 4041, InvalidVrCode = 4047;

        static readonly string[] VRs =
        {
            "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UT", "UI", "SS", "US", "AT", "SL", "UL", "FL", "FD",
            "UN", "OB", "OW", "OL", "OF", "SQ"
        };

        string mFile;
        List<DicomElement> mMeta = new List<DicomElement>();
        List<DicomElement> mData;
        string mTransferSyntax = DicomFile.ExplicitLE;
        bool mChanged;
        int mStatus = NormalCompletion;
        readonly Stack<(List<DicomElement> items, DicomElement sequence, int index)> mSequences = new Stack<(List<DicomElement>, DicomElement, int)>();
        List<DicomElement> mCurrent;
        int mTagCursor;
        (uint tag, int index) mValueCursor;

        public int MergeAppId { get; set; }
        public byte ReadUpToPixelsOnly { get; set; }
        public int MCStatus => mStatus;
        public string MCStatusText => mStatus == NormalCompletion ? "Normal completion" : "Status " + mStatus;

        Exception Fail(int status, string message)
        {
            mStatus = status;
            return new InvalidOperationException(message);
        }

        void Ok() { mStatus = NormalCompletion; }

        List<DicomElement> Current
        {
            get
            {
                if (mCurrent == null) throw Fail(NoFileSystem, "no file or message is open");
                return mCurrent;
            }
        }

        static uint Tag(int group, int element) => (uint)((group & 0xffff) << 16 | (element & 0xffff));

        DicomElement Find(uint tag) => Current.FirstOrDefault(e => e.Tag == tag);

        static int VrCode(string vr)
        {
            int i = Array.IndexOf(VRs, vr);
            return i < 0 ? 22 : i;
        }

        public void Open(string file)
        {
            mSequences.Clear();
            try
            {
                byte[] data = File.ReadAllBytes(file);
                mData = DicomFile.Read(data, ReadUpToPixelsOnly != 0, out mMeta, out mTransferSyntax);
            }
            catch (Exception e)
            {
                mCurrent = mData = null;
                throw Fail(InvalidFile, "cannot read " + file + ": " + e.Message);
            }
            mFile = file;
            mCurrent = mData;
            mTagCursor = 0;
            mChanged = false;
            Ok();
        }

        public void OpenMessage(string service, int command)
        {
            mSequences.Clear();
            mFile = null;
            mMeta = new List<DicomElement>();
            mCurrent = mData = new List<DicomElement>();
            mTransferSyntax = DicomFile.ExplicitLE;
            mTagCursor = 0;
            Ok();
        }

        public void Close(int commit)
        {
            if (commit != 0 && mChanged && mFile != null)
                Save(mFile);
            mSequences.Clear();
            mCurrent = mData = null;
            mFile = null;
            Ok();
        }

        public void SaveAs(string fileName)
        {
            if (mData == null) throw Fail(NoFileSystem, "no file is open");
            Save(fileName);
        }

        void Save(string fileName)
        {
            var meta = mMeta.Where(m => m.Tag != 0x00020010 && m.Tag != 0x00020002 && m.Tag != 0x00020003).ToList();
            void Set(uint tag, string vr, string value) { if (value != null) meta.Add(new DicomElement { Tag = tag, VR = vr, Value = DicomFile.Encode(vr, new List<string> { value }) }); }
            if (!meta.Any(m => m.Tag == 0x00020001)) meta.Add(new DicomElement { Tag = 0x00020001, VR = "OB", Value = new byte[] { 0, 1 } });
            Set(0x00020002, "UI", Value(mData, 0x00080016) ?? DicomFile.Text(mMeta.FirstOrDefault(m => m.Tag == 0x00020002)?.Value ?? new byte[0]).TrimEnd('\0', ' '));
            Set(0x00020003, "UI", Value(mData, 0x00080018) ?? DicomFile.Text(mMeta.FirstOrDefault(m => m.Tag == 0x00020003)?.Value ?? new byte[0]).TrimEnd('\0', ' '));
            Set(0x00020010, "UI", mTransferSyntax);
            try
            {
                File.WriteAllBytes(fileName, DicomFile.Write(meta, mData, mTransferSyntax));
            }
            catch (Exception e)
            {
                throw Fail(NoFileSystem, "cannot write " + fileName + ": " + e.Message);
            }
            mChanged = false;
            Ok();
        }

        static string Value(List<DicomElement> list, uint tag)
        {
            var el = list.FirstOrDefault(e => e.Tag == tag);
            return el == null ? null : DicomFile.Values(el).FirstOrDefault();
        }

        DicomElement Create(uint tag, string vr)
        {
            var el = new DicomElement { Tag = tag, VR = vr };
            if (vr == "SQ") el.Items = new List<List<DicomElement>>();
            Current.Add(el);
            Current.Sort((a, b) => a.Tag.CompareTo(b.Tag));
            mChanged = true;
            return el;
        }

        public void CreateTag(int group, int element)
        {
            uint tag = Tag(group, element);
            var el = Find(tag);
            if (el == null)
                Create(tag, DicomFile.DefaultVR(tag));
            else
            {
                // an existing tag loses its contents
                el.Value = new byte[0];
                if (el.Items != null) el.Items.Clear();
                mChanged = true;
            }
            Ok();
        }

        public void GetNextTag(out int group, out int element, out int VR, out int numValues)
        {
            var list = Current;
            if (mTagCursor >= list.Count)
            {
                group = element = VR = 0;
                numValues = -1;
                mStatus = NoMoreAttributes;
                return;
            }
            var el = list[mTagCursor++];
            group = el.Group;
            element = el.Element;
            VR = VrCode(el.VR);
            numValues = Count(el);
            Ok();
        }

        static int Count(DicomElement el) => el.VR == "SQ" ? el.Items.Count : DicomFile.Values(el).Count;

        public void GetTagInfo(int group, int element, out int found, out int VR, out int numValues)
        {
            Info(Find(Tag(group, element)), out found, out VR, out numValues);
        }

        void Info(DicomElement el, out int found, out int VR, out int numValues)
        {
            found = el != null ? 1 : 0;
            VR = el != null ? VrCode(el.VR) : 0;
            numValues = el != null ? Count(el) : 0;
            if (el == null) mStatus = NotFound; else Ok();
        }

        /// <summary>The private block (0x10..0xFF) the creator owns in the group, or -1.</summary>
        int Block(string creator, ushort group)
        {
            for (int b = 0x10; b <= 0xff; b++)
            {
                var el = Find(Tag(group, b));
                if (el != null && DicomFile.Text(el.Value).TrimEnd(' ', '\0') == creator) return b;
            }
            return -1;
        }

        DicomElement FindPrivate(string creator, ushort group, byte element)
        {
            int b = Block(creator, group);
            return b < 0 ? null : Find(Tag(group, b << 8 | element));
        }

        public void GetPrivateTagInfo(string creator, ushort group, byte element, out int found, out int VR, out int numValues)
        {
            Info(FindPrivate(creator, group, element), out found, out VR, out numValues);
        }

        string First(DicomElement el, out int found)
        {
            if (el == null)
            {
                found = 0;
                mStatus = NotFound;
                return null;
            }
            found = 1;
            mValueCursor = (el.Tag, 1);
            var values = DicomFile.Values(el);
            Ok();
            return values.Count > 0 ? values[0] : string.Empty;
        }

        public string GetFirstTagValue(int group, int element, out int found) => First(Find(Tag(group, element)), out found);

        public string GetNextTagValue(int group, int element)
        {
            uint tag = Tag(group, element);
            var el = Find(tag);
            var values = el == null ? new List<string>() : DicomFile.Values(el);
            int index = mValueCursor.tag == tag ? mValueCursor.index : 1;
            if (index >= values.Count)
            {
                mStatus = NoMoreValues;
                return null;
            }
            mValueCursor = (tag, index + 1);
            Ok();
            return values[index];
        }

        public string GetFirstPrivateTagValue(string creator, ushort group, byte element, out int found) => First(FindPrivate(creator, group, element), out found);

        public string GetUnknownValue(string creator, ushort group, byte element, out int size)
        {
            var el = FindPrivate(creator, group, element);
            if (el == null)
            {
                size = 0;
                mStatus = NotFound;
                return null;
            }
            size = el.Value.Length;
            Ok();
            return DicomFile.Text(el.Value);
        }

        public int SetPrivateTagVR(string creator, ushort group, byte element, int VR)
        {
            var el = FindPrivate(creator, group, element);
            if (el == null || VR < 0 || VR >= VRs.Length) { mStatus = el == null ? NotFound : InvalidVrCode; return 0; }
            el.VR = VRs[VR];
            mChanged = true;
            Ok();
            return 1;
        }

        void SetValues(DicomElement el, List<string> values)
        {
            try
            {
                el.Value = DicomFile.Encode(el.VR, values);
            }
            catch (FormatException)
            {
                throw Fail(4045, "invalid value for VR " + el.VR);
            }
            mChanged = true;
            Ok();
        }

        public void SetFirstTagValue(int group, int element, string value)
        {
            uint tag = Tag(group, element);
            var el = Find(tag) ?? Create(tag, DicomFile.DefaultVR(tag));
            SetValues(el, new List<string> { value ?? string.Empty });
        }

        public void SetNextTagValue(int group, int element, string value)
        {
            uint tag = Tag(group, element);
            var el = Find(tag);
            bool created = el == null;
            if (created) el = Create(tag, DicomFile.DefaultVR(tag));
            var values = DicomFile.Values(el);
            if (values.Count == 0 && !created) values.Add(string.Empty);
            values.Add(value ?? string.Empty);
            SetValues(el, values);
        }

        public void DeleteTags(int firstGroup, int firstElement, int lastGroup, int lastElement)
        {
            uint first = Tag(firstGroup, firstElement), last = Tag(lastGroup, lastElement);
            if (Current.RemoveAll(e => e.Tag >= first && e.Tag <= last) > 0) mChanged = true;
            Ok();
        }

        public int OpenSequence(int group, int element)
        {
            var el = Find(Tag(group, element));
            if (el == null || el.VR != "SQ")
            {
                mStatus = NotFound;
                return 0;
            }
            if (el.Items.Count == 0)
            {
                el.Items.Add(new List<DicomElement>());
                mChanged = true;
            }
            mSequences.Push((mCurrent, el, 0));
            mCurrent = el.Items[0];
            mTagCursor = 0;
            Ok();
            return 1;
        }

        public int NextSequence(int group, int element)
        {
            if (mSequences.Count == 0 || mSequences.Peek().sequence.Tag != Tag(group, element))
            {
                mStatus = NotFound;
                return 0;
            }
            var (parent, sequence, index) = mSequences.Peek();
            if (index + 1 >= sequence.Items.Count)
            {
                mStatus = 4033;
                return 0;
            }
            mSequences.Pop();
            mSequences.Push((parent, sequence, index + 1));
            mCurrent = sequence.Items[index + 1];
            mTagCursor = 0;
            Ok();
            return 1;
        }

        public void CloseSequence()
        {
            if (mSequences.Count > 0)
            {
                mCurrent = mSequences.Pop().items;
                mTagCursor = 0;
            }
            Ok();
        }

        public void CloseMergeLibrary() { }

        public void CreatePrivateTag(string creator, ushort group, byte element, int VR)
        {
            if ((group & 1) == 0 || string.IsNullOrEmpty(creator)) throw Fail(InvalidPrivateCode, "not a private group");
            int b = Block(creator, group);
            if (b < 0)
            {
                b = Enumerable.Range(0x10, 0xf0).First(x => Find(Tag(group, x)) == null);
                var owner = Create(Tag(group, b), "LO");
                owner.Value = DicomFile.Encode("LO", new List<string> { creator });
            }
            uint tag = Tag(group, b << 8 | element);
            if (Find(tag) != null) throw Fail(TagAlreadyExists, "tag exists");
            Create(tag, VR >= 0 && VR < VRs.Length ? VRs[VR] : "UN");
            Ok();
        }

        public void DeletePrivateTag(string creator, ushort group, byte element)
        {
            var el = FindPrivate(creator, group, element);
            if (el != null) { Current.Remove(el); mChanged = true; }
            Ok();
        }

        public void DeletePrivateTags(string creator, ushort group)
        {
            int b = Block(creator, group);
            if (b >= 0)
            {
                Current.RemoveAll(e => e.Group == group && (e.Element == b || e.Element >> 8 == b));
                mChanged = true;
            }
            Ok();
        }

        public void SetFirstPrivateTagValue(string creator, ushort group, byte element, string value)
        {
            var el = FindPrivate(creator, group, element);
            if (el == null)
            {
                CreatePrivateTag(creator, group, element, Array.IndexOf(VRs, "LO"));
                el = FindPrivate(creator, group, element);
            }
            SetValues(el, new List<string> { value ?? string.Empty });
        }
    }
}
