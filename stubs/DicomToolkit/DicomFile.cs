// Stand-in for the DICOM toolkit COM component (see README): reads and writes DICOM Part 10 files
// (file meta group, explicit and implicit VR little endian, defined and undefined lengths,
// sequences and items, private tags).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace interop.cmpDWDicomMCLib
{
    internal class DicomElement
    {
        public uint Tag;
        public string VR;
        public byte[] Value = new byte[0];
        public List<List<DicomElement>> Items;
        public bool Encapsulated;

        public ushort Group => (ushort)(Tag >> 16);
        public ushort Element => (ushort)(Tag & 0xffff);
    }

    internal static class DicomFile
    {
        public const string ImplicitLE = "1.2.840.10008.1.2";
        public const string ExplicitLE = "1.2.840.10008.1.2.1";
        const uint ItemTag = 0xFFFEE000, ItemEnd = 0xFFFEE00D, SequenceEnd = 0xFFFEE0DD, PixelData = 0x7FE00010;

        static readonly HashSet<string> LongVRs = new HashSet<string> { "OB", "OW", "OF", "OD", "OL", "OV", "SQ", "UT", "UN", "UC", "UR", "SV", "UV" };
        public static readonly HashSet<string> TextVRs = new HashSet<string> { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UT", "UI", "UC", "UR" };

        /// <summary>The VRs of the tags the tools use, for implicit VR files and new tags.</summary>
        static readonly Dictionary<uint, string> Dictionary = new Dictionary<uint, string>
        {
            { 0x00020001, "OB" }, { 0x00020002, "UI" }, { 0x00020003, "UI" }, { 0x00020010, "UI" }, { 0x00020012, "UI" }, { 0x00020013, "SH" },
            { 0x00080005, "CS" }, { 0x00080008, "CS" }, { 0x00080016, "UI" }, { 0x00080018, "UI" }, { 0x00080020, "DA" }, { 0x00080021, "DA" },
            { 0x00080030, "TM" }, { 0x00080031, "TM" }, { 0x00080050, "SH" }, { 0x00080060, "CS" }, { 0x00080070, "LO" }, { 0x00080080, "LO" },
            { 0x00080090, "PN" }, { 0x00081030, "LO" }, { 0x0008103E, "LO" }, { 0x00081110, "SQ" }, { 0x00081115, "SQ" }, { 0x00081140, "SQ" },
            { 0x00081150, "UI" }, { 0x00081155, "UI" }, { 0x00100010, "PN" }, { 0x00100020, "LO" }, { 0x00100021, "LO" }, { 0x00100030, "DA" },
            { 0x00100040, "CS" }, { 0x00101010, "AS" }, { 0x0020000D, "UI" }, { 0x0020000E, "UI" }, { 0x00200010, "SH" }, { 0x00200011, "IS" },
            { 0x00200013, "IS" }, { 0x00280002, "US" }, { 0x00280004, "CS" }, { 0x00280010, "US" }, { 0x00280011, "US" }, { 0x00280100, "US" },
            { 0x00280101, "US" }, { 0x00280102, "US" }, { 0x00280103, "US" }, { 0x7FE00010, "OW" }, { 0x00400275, "SQ" }, { 0x00321064, "SQ" },
        };

        public static string DefaultVR(uint tag)
        {
            if (Dictionary.TryGetValue(tag, out string vr)) return vr;
            ushort g = (ushort)(tag >> 16), e = (ushort)(tag & 0xffff);
            if (e == 0) return "UL";
            if ((g & 1) == 1 && e >= 0x10 && e <= 0xff) return "LO";
            return "UN";
        }

        // ------------------------------------------------------------ reading

        /// <summary>Reads a Part 10 file (or a bare implicit VR data set); stops before the pixel data when asked.</summary>
        public static List<DicomElement> Read(byte[] data, bool upToPixelData, out List<DicomElement> meta, out string transferSyntax)
        {
            meta = new List<DicomElement>();
            int pos = 0;
            transferSyntax = ImplicitLE;
            if (data.Length >= 132 && Encoding.ASCII.GetString(data, 128, 4) == "DICM")
            {
                pos = 132;
                while (pos + 8 <= data.Length && BitConverter.ToUInt16(data, pos) == 0x0002)
                    meta.Add(ReadElement(data, ref pos, true, false));
                var ts = meta.FirstOrDefault(m => m.Tag == 0x00020010);
                if (ts != null) transferSyntax = Text(ts.Value).Trim('\0', ' ');
            }
            bool explicitVR = transferSyntax != ImplicitLE;
            var list = new List<DicomElement>();
            while (pos + 8 <= data.Length)
            {
                uint tag = TagAt(data, pos);
                if (upToPixelData && tag == PixelData) break;
                list.Add(ReadElement(data, ref pos, explicitVR, upToPixelData));
            }
            if (pos < data.Length && !upToPixelData) throw new InvalidDataException("trailing bytes");
            return list;
        }

        static uint TagAt(byte[] d, int pos) => (uint)(BitConverter.ToUInt16(d, pos) << 16 | BitConverter.ToUInt16(d, pos + 2));

        static DicomElement ReadElement(byte[] d, ref int pos, bool explicitVR, bool upToPixelData)
        {
            var el = new DicomElement { Tag = TagAt(d, pos) };
            pos += 4;
            uint length;
            if (explicitVR)
            {
                el.VR = Encoding.ASCII.GetString(d, pos, 2);
                if (!char.IsUpper(el.VR[0]) || !char.IsUpper(el.VR[1])) throw new InvalidDataException("bad VR");
                if (LongVRs.Contains(el.VR)) { length = BitConverter.ToUInt32(d, pos + 4); pos += 8; }
                else { length = BitConverter.ToUInt16(d, pos + 2); pos += 4; }
            }
            else
            {
                el.VR = DefaultVR(el.Tag);
                length = BitConverter.ToUInt32(d, pos);
                pos += 4;
                if (length == 0xFFFFFFFF && el.VR == "UN") el.VR = "SQ";
            }
            if (el.VR == "SQ")
            {
                el.Items = new List<List<DicomElement>>();
                int end = length == 0xFFFFFFFF ? int.MaxValue : checked(pos + (int)length);
                while (pos < end && pos + 8 <= d.Length)
                {
                    uint tag = TagAt(d, pos);
                    uint itemLength = BitConverter.ToUInt32(d, pos + 4);
                    pos += 8;
                    if (tag == SequenceEnd) break;
                    if (tag != ItemTag) throw new InvalidDataException("bad item");
                    var item = new List<DicomElement>();
                    int itemEnd = itemLength == 0xFFFFFFFF ? int.MaxValue : checked(pos + (int)itemLength);
                    while (pos < itemEnd && pos + 8 <= d.Length)
                    {
                        if (TagAt(d, pos) == ItemEnd) { pos += 8; break; }
                        item.Add(ReadElement(d, ref pos, explicitVR, false));
                    }
                    el.Items.Add(item);
                }
                if (pos > d.Length) throw new InvalidDataException("cut short");
                return el;
            }
            if (length == 0xFFFFFFFF)
            {
                // encapsulated pixel data: items up to the sequence delimiter, kept as they are
                int start = pos;
                while (true)
                {
                    if (pos + 8 > d.Length) throw new InvalidDataException("cut short");
                    uint tag = TagAt(d, pos);
                    uint len = BitConverter.ToUInt32(d, pos + 4);
                    pos += 8;
                    if (tag == SequenceEnd) break;
                    pos = checked(pos + (int)len);
                }
                el.Encapsulated = true;
                el.Value = d.Skip(start).Take(pos - 8 - start).ToArray();
                return el;
            }
            if (pos + length > d.Length) throw new InvalidDataException("cut short");
            el.Value = new byte[length];
            Array.Copy(d, pos, el.Value, 0, length);
            pos += (int)length;
            return el;
        }

        // ------------------------------------------------------------ writing

        public static byte[] Write(List<DicomElement> meta, List<DicomElement> dataSet, string transferSyntax)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[128]);
            w.Write(Encoding.ASCII.GetBytes("DICM"));
            var metaBody = new MemoryStream();
            var mw = new BinaryWriter(metaBody);
            foreach (var el in meta.Where(m => m.Tag != 0x00020000).OrderBy(m => m.Tag))
                WriteElement(mw, el, true);
            WriteElement(w, new DicomElement { Tag = 0x00020000, VR = "UL", Value = BitConverter.GetBytes((uint)metaBody.Length) }, true);
            w.Write(metaBody.ToArray());
            bool explicitVR = transferSyntax != ImplicitLE;
            foreach (var el in dataSet.OrderBy(e => e.Tag))
                WriteElement(w, el, explicitVR);
            return ms.ToArray();
        }

        static void WriteTag(BinaryWriter w, uint tag)
        {
            w.Write((ushort)(tag >> 16));
            w.Write((ushort)(tag & 0xffff));
        }

        static void WriteElement(BinaryWriter w, DicomElement el, bool explicitVR)
        {
            WriteTag(w, el.Tag);
            bool undefined = el.VR == "SQ" || el.Encapsulated;
            byte[] value = el.Value;
            if (!undefined && value.Length % 2 == 1)
                value = value.Concat(new byte[] { (byte)(el.VR == "UI" || !TextVRs.Contains(el.VR) ? 0 : ' ') }).ToArray();
            uint length = undefined ? 0xFFFFFFFF : (uint)value.Length;
            if (explicitVR)
            {
                w.Write(Encoding.ASCII.GetBytes(el.VR));
                if (LongVRs.Contains(el.VR)) { w.Write((ushort)0); w.Write(length); }
                else w.Write((ushort)length);
            }
            else w.Write(length);
            if (el.VR == "SQ")
            {
                foreach (var item in el.Items)
                {
                    WriteTag(w, ItemTag);
                    w.Write(0xFFFFFFFF);
                    foreach (var child in item.OrderBy(e => e.Tag)) WriteElement(w, child, explicitVR);
                    WriteTag(w, ItemEnd);
                    w.Write(0u);
                }
                WriteTag(w, SequenceEnd);
                w.Write(0u);
                return;
            }
            w.Write(value);
            if (el.Encapsulated)
            {
                WriteTag(w, SequenceEnd);
                w.Write(0u);
            }
        }

        // ------------------------------------------------------------ values

        public static string Text(byte[] b) => Encoding.Latin1.GetString(b);

        /// <summary>The element's values as strings.</summary>
        public static List<string> Values(DicomElement el)
        {
            var v = new List<string>();
            if (el.VR == "SQ") return v;
            if (TextVRs.Contains(el.VR))
            {
                string s = Text(el.Value).TrimEnd(' ', '\0');
                if (s.Length == 0) return v;
                if (el.VR == "LT" || el.VR == "ST" || el.VR == "UT" || el.VR == "UR") v.Add(s);
                else v.AddRange(s.Split('\\').Select(x => el.VR == "UI" ? x.Trim('\0', ' ') : x.Trim()));
                return v;
            }
            int size = el.VR == "US" || el.VR == "SS" ? 2 : el.VR == "UL" || el.VR == "SL" || el.VR == "FL" || el.VR == "AT" ? 4 : el.VR == "FD" ? 8 : 0;
            if (size == 0)
            {
                if (el.Value.Length > 0) v.Add(Text(el.Value));
                return v;
            }
            for (int i = 0; i + size <= el.Value.Length; i += size)
            {
                switch (el.VR)
                {
                    case "US": v.Add(BitConverter.ToUInt16(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "SS": v.Add(BitConverter.ToInt16(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "UL": v.Add(BitConverter.ToUInt32(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "SL": v.Add(BitConverter.ToInt32(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "FL": v.Add(BitConverter.ToSingle(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "FD": v.Add(BitConverter.ToDouble(el.Value, i).ToString(CultureInfo.InvariantCulture)); break;
                    case "AT": v.Add(BitConverter.ToUInt32(el.Value, i).ToString("X8", CultureInfo.InvariantCulture)); break;
                }
            }
            return v;
        }

        /// <summary>Encodes string values for the element's VR.</summary>
        public static byte[] Encode(string vr, List<string> values)
        {
            if (TextVRs.Contains(vr)) return Encoding.Latin1.GetBytes(string.Join("\\", values));
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (var s in values)
            {
                switch (vr)
                {
                    case "US": w.Write(ushort.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "SS": w.Write(short.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "UL": w.Write(uint.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "SL": w.Write(int.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "FL": w.Write(float.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "FD": w.Write(double.Parse(s, CultureInfo.InvariantCulture)); break;
                    case "AT": w.Write(uint.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture)); break;
                    default: w.Write(Encoding.Latin1.GetBytes(s)); break;
                }
            }
            return ms.ToArray();
        }
    }
}
