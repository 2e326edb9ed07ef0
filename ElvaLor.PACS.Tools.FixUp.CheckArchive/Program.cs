/*
 * Creates a CheckArchive for the given database path, copies the command-line switches and time
 * window onto it, and then runs it. Any exception is printed to the console instead of leaving
 * Main.
 */
using System;
using System.CommandLine;
using System.CommandLine.Invocation;

namespace ElvaLor.PACS.Tools.FixUp.CheckArchive
{
    class Program
    {
        /// <summary>
        /// Every parameter has a default, so any switch left out turns its check off, and the
        /// database path falls back to the current directory ".".
        /// </summary>
        static void Main(
            string db = ".",
            bool restart = false,
            bool restore = false,
            bool filesize = false,
            bool checksum = false,
            bool dicom = false,
            bool compress = false,
            TimeSpan startTime = new TimeSpan(),
            TimeSpan stopTime = new TimeSpan())
        {

            try
            {
                
                CheckArchive ca = new CheckArchive(db);

                // Set optional execution params
                ca.Restart = restart;
                ca.Restore = restore;
                ca.VerifyFileSize = filesize;
                ca.VerifyCheckSum = checksum;
                ca.VerifyDICOM = dicom;
                ca.VerifyCompress = compress;

                // Timeframe, default is not set
                ca.mStartTime = startTime;
                ca.mStopTime = stopTime;


                // run is called only after all options are set, so it works with their final
                // values.
                ca.run();
            }
            catch (Exception e)
            {
                // The exception is caught here, so Main still returns normally when the tool
                // fails.
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }
}
