/*
 * Checks that DWTagRW can read tags and write them back. Each test works in its own temp folder,
 * which Dispose deletes. Sample builds the shared fixture: a tag with two values, a numeric tag, a
 * sequence with one item and a private tag. The implicit-VR test builds its file byte by byte
 * instead. Each test opens a file, reads or sets tags, then ends with Close(true) to save in
 * place, Close(false) to discard, or SaveAs for a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MilaRen.DicomWeb.cmpDWTagRW;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>DWTagRW on the DICOM toolkit stand-in: reading and changing tags of Part 10 files.</summary>
    public class DicomTagTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder. Dispose
        /// deletes it recursively, so each test must create it, which DicomFiles.Write and the
        /// implicit-VR test both do.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "dicom-" + Guid.NewGuid().ToString("N"));
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Writes a.dcm with DicomFiles, then reopens it to add the extra tags and saves them in
        /// place with Close(true).
        /// </summary>
        string Sample()
        {
            string path = Path.Combine(dir, "a.dcm");
            DicomFiles.Write(path, "Doe^Jane", "P1", "1.2.3", "1.2.3.1.1");
            var rw = new DWTagRW();
            rw.Open(path);
            rw.SetFirstTagValue(0x0008, 0x0008, "ORIGINAL");
            // A second value after SetFirstTagValue gives (0008,0008) the value count of 2 that
            // the read test expects.
            rw.SetNextTagValue(0x0008, 0x0008, "PRIMARY");
            rw.SetFirstTagValue(0x0028, 0x0010, "512");
            rw.CreateTag(0x0008, 0x1115);
            rw.OpenSequence(0x0008, 0x1115);
            rw.SetFirstTagValue(0x0020, 0x000E, "1.2.3.9");
            rw.CloseSequence();
            // The private element is declared first with creator "ELVALOR 1", group 0029, element
            // 0x10 and VR LO, then given its value.
            rw.CreatePrivateTag("ELVALOR 1", 0x0029, 0x10, MC_VR.LO);
            rw.SetFirstPrivateTagValue("ELVALOR 1", 0x0029, 0x10, "private value");
            rw.Close(true);
            return path;
        }

        [Fact]
        public void ReadsTagsValuesPrivateTagsAndSequences()
        {
            var rw = new DWTagRW();
            rw.Open(Sample());

            Assert.Equal("Doe^Jane", rw.GetFirstTagValue(0x0010, 0x0010));
            Assert.True(rw.GetTagInfo(0x0008, 0x0008, out int vr, out int count));
            Assert.Equal((int)MC_VR.CS, vr);
            Assert.Equal(2, count);
            Assert.Equal("ORIGINAL", rw.GetFirstTagValue(0x0008, 0x0008));
            Assert.Equal("PRIMARY", rw.GetNextTagValue(0x0008, 0x0008));
            // Once both values have been read, a further GetNextTagValue yields null rather than
            // throwing.
            Assert.Null(rw.GetNextTagValue(0x0008, 0x0008));
            Assert.Equal("512", rw.GetFirstTagValue(0x0028, 0x0010));
            Assert.Equal("private value", rw.GetFirstPrivateTagValue("ELVALOR 1", 0x0029, 0x10, out bool found));
            Assert.True(found);
            Assert.True(rw.OpenSequence(0x0008, 0x1115));
            Assert.Equal("1.2.3.9", rw.GetFirstTagValue(0x0020, 0x000E));
            // The sequence holds one item only, so moving to a next item fails.
            Assert.False(rw.NextSequence(0x0008, 0x1115));
            rw.CloseSequence();
            // After CloseSequence, reads are back at top level, where the series UID is the study
            // UID "1.2.3" plus ".1".
            Assert.Equal("1.2.3.1", rw.GetFirstTagValue(0x0020, 0x000E));

            // GetTags walks every tag and returns false at the end. Each tag is packed as group <<
            // 16 | element, so (0010,0020) becomes 0x00100020, and the HashSet check fails if any
            // tag comes up twice.
            var tags = new List<int>();
            while (rw.GetTags(out int g, out int e, out int v, out int n)) tags.Add(g << 16 | e);
            Assert.Equal(tags.Count, new HashSet<int>(tags).Count);
            Assert.Contains(0x00100020, tags);
            // (0010,0030) is absent. GetTagInfo returns false, the overload with a found flag
            // reports false without throwing, and the plain overload throws ApplicationException.
            Assert.False(rw.GetTagInfo(0x0010, 0x0030, out vr, out count));
            rw.GetFirstTagValue(0x0010, 0x0030, out found);
            Assert.False(found);
            Assert.Throws<ApplicationException>(() => rw.GetFirstTagValue(0x0010, 0x0030));
            rw.Close(false);
        }

        /// <summary>
        /// Builds one implicit-VR element: 2-byte group, 2-byte element, 4-byte length, then the
        /// value, in BitConverter's byte order, which is little-endian on a little-endian machine.
        /// For example, (0010,0010) with "Doe^Jane" gives 10 00 10 00 08 00 00 00 followed by the 8
        /// name bytes. With undefined set, the length field is 0xFFFFFFFF.
        /// </summary>
        static byte[] Implicit(ushort group, ushort element, byte[] value, bool undefined = false)
        {
            var b = new List<byte>();
            b.AddRange(BitConverter.GetBytes(group));
            b.AddRange(BitConverter.GetBytes(element));
            b.AddRange(BitConverter.GetBytes(undefined ? 0xFFFFFFFF : (uint)value.Length));
            b.AddRange(value);
            return b.ToArray();
        }

        [Fact]
        public void ReadsImplicitVrFilesWithUndefinedLengthSequences()
        {
            // A 128-byte zero preamble and "DICM" open the file, as Part 10 requires.
            var file = new List<byte>(new byte[128]);
            file.AddRange(System.Text.Encoding.ASCII.GetBytes("DICM"));
            byte[] ts = System.Text.Encoding.ASCII.GetBytes("1.2.840.10008.1.2\0");
            // The only meta element is (0002,0010), written with explicit VR "UI" and a 2-byte
            // length. The UID with its trailing NUL is 18 bytes, an even length that fits the
            // single low byte.
            file.AddRange(new byte[] { 2, 0, 0x10, 0, (byte)'U', (byte)'I', (byte)ts.Length, 0 });
            file.AddRange(ts);
            // A sequence of undefined length, holding one defined-length item with a series UID,
            // closed by the (FFFE,E0DD) sequence delimiter.
            file.AddRange(Implicit(0x0008, 0x1115, new byte[0], undefined: true));
            file.AddRange(Implicit(0xFFFE, 0xE000, Implicit(0x0020, 0x000E, System.Text.Encoding.ASCII.GetBytes("1.2.9\0"))));
            file.AddRange(Implicit(0xFFFE, 0xE0DD, new byte[0]));
            file.AddRange(Implicit(0x0010, 0x0010, System.Text.Encoding.ASCII.GetBytes("Doe^Jane")));
            // Rows is stored as a binary 16-bit value, yet the reader is expected to return it as
            // the text "256".
            file.AddRange(Implicit(0x0028, 0x0010, BitConverter.GetBytes((ushort)256)));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "implicit.dcm");
            File.WriteAllBytes(path, file.ToArray());

            var rw = new DWTagRW();
            rw.Open(path);
            Assert.Equal("Doe^Jane", rw.GetFirstTagValue(0x0010, 0x0010));
            Assert.Equal("256", rw.GetFirstTagValue(0x0028, 0x0010));
            Assert.True(rw.OpenSequence(0x0008, 0x1115));
            Assert.Equal("1.2.9", rw.GetFirstTagValue(0x0020, 0x000E));
            rw.CloseSequence();
            // Saves a new tag in place and reopens the file, checking that both the new tag and
            // the existing name survive rewriting a file that was read as implicit VR.
            rw.SetFirstTagValue(0x0010, 0x0020, "P9");
            rw.Close(true);
            rw.Open(path);
            Assert.Equal("P9", rw.GetFirstTagValue(0x0010, 0x0020));
            Assert.Equal("Doe^Jane", rw.GetFirstTagValue(0x0010, 0x0010));
            rw.Close(false);
        }

        [Fact]
        public void ChangedTagsAreSavedAndReadBack()
        {
            string path = Sample();
            string copy = Path.Combine(dir, "b.dcm");
            var rw = new DWTagRW();
            rw.Open(path);
            rw.SetFirstTagValue(0x0010, 0x0010, "Roe^Richard");
            rw.SetFirstTagValue(0x0010, 0x0030, "19650302");
            // Start and end tags are equal, so the range removes (0008,0008) only.
            rw.DeleteTags(0x0008, 0x0008, 0x0008, 0x0008);
            rw.DeletePrivateTags("ELVALOR 1", 0x0029);
            // A sequence created without items, which the copy later reports with a count of 0.
            rw.CreateTag(0x0008, 0x1115);
            // SetNextTagValue on a tag not yet present is expected to create it, since "CT" is
            // read back as its first value.
            rw.SetNextTagValue(0x0008, 0x0060, "CT");
            // No CreatePrivateTag call comes before this, so setting a value under the new creator
            // "ELVALOR 2" must create the element itself.
            rw.SetFirstPrivateTagValue("ELVALOR 2", 0x0029, 0x11, "new private");
            // The changes go only to the copy. Close(false) leaves a.dcm untouched, which the
            // reread of "Doe^Jane" confirms.
            rw.SaveAs(copy);
            rw.Close(false);

            rw.Open(copy);
            Assert.Equal("Roe^Richard", rw.GetFirstTagValue(0x0010, 0x0010));
            Assert.Equal("19650302", rw.GetFirstTagValue(0x0010, 0x0030));
            Assert.False(rw.GetTagInfo(0x0008, 0x0008, out _, out _));
            Assert.False(rw.GetPrivateTagInfo("ELVALOR 1", 0x0029, 0x10, out _, out _));
            Assert.True(rw.GetTagInfo(0x0008, 0x1115, out _, out int items));
            Assert.Equal(0, items);
            Assert.Equal("CT", rw.GetFirstTagValue(0x0008, 0x0060));
            Assert.Equal("new private", rw.GetFirstPrivateTagValue("ELVALOR 2", 0x0029, 0x11, out _));
            rw.Close(false);
            rw.Open(path);
            Assert.Equal("Doe^Jane", rw.GetFirstTagValue(0x0010, 0x0010));
            rw.Close(false);

            // When opened with the second argument true, saving on Close throws
            // ApplicationException. The instance is then disposed and still used to try opening a
            // file that does not exist.
            rw.Open(path, true);
            Assert.Throws<ApplicationException>(() => rw.Close(true));
            rw.Dispose();
            var ex = Assert.Throws<ApplicationException>(() => rw.Open(Path.Combine(dir, "missing.dcm")));
            Assert.Contains("MC_INVALID_FILE", ex.Message);
        }
    }
}
