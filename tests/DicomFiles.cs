/*
 * Writes a small DICOM Part 10 file with DWTagRW. It starts a new STORAGE message and sets the SOP
 * class and instance UIDs, study date and time, patient name and ID, and the study and series
 * UIDs. It saves the message to the path, then closes without saving again.
 */
using MilaRen.DicomWeb.cmpDWTagRW;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Writes the DICOM files the tests need, through DWTagRW itself.</summary>
    static class DicomFiles
    {
        public static void Write(string path, string patientName, string patientId, string studyUid, string sopUid,
            string studyDate = "20240105", string studyTime = "101500")
        {
            // Callers pass nested paths, such as a raid or Level0 folder under a fresh temp
            // directory, so the folders are created first.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var rw = new DWTagRW();
            rw.OpenMessage("STORAGE", 1);
            rw.SetFirstTagValue(0x0008, 0x0016, "1.2.840.10008.5.1.4.1.1.2");
            rw.SetFirstTagValue(0x0008, 0x0018, sopUid);
            rw.SetFirstTagValue(0x0008, 0x0020, studyDate);
            rw.SetFirstTagValue(0x0008, 0x0030, studyTime);
            rw.SetFirstTagValue(0x0010, 0x0010, patientName);
            rw.SetFirstTagValue(0x0010, 0x0020, patientId);
            rw.SetFirstTagValue(0x0020, 0x000D, studyUid);
            rw.SetFirstTagValue(0x0020, 0x000E, studyUid + ".1");
            rw.SaveAs(path);
            rw.Close(false);
        }
    }
}
