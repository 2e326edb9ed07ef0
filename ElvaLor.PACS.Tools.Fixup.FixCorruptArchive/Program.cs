/*
 * Entry point that copies the command-line options onto a FixSizeAndChecksum instance and calls
 * run once they are all set; any exception is printed to the console.
 */
using System;
using System.CommandLine.Invocation;

namespace ElvaLor.PACS.Tools.Fixup.FixCorruptArchive
{
    class Program
    {
        /// <summary>
        /// When an option is omitted, the database path is ".", every fix flag is off, and
        /// verbosity is 1.
        /// </summary>
        static void Main(string db = ".", bool dryrun = false, bool fixChecksum = false, bool removeDeleted = false, 
            bool deleteOrphans = false, bool deleteMissing = false, int verboseLevel = 1)
        {
            try
            {
                FixSizeAndChecksum f = new FixSizeAndChecksum(db);
                f.DryRun = dryrun;
                f.FixChecksum = fixChecksum;
                f.RemoveDeleted = removeDeleted;
                f.DeleteOrphans = deleteOrphans;
                f.DeleteMissing = deleteMissing;
                f.VerboseLevel = verboseLevel;
                f.run();
            }
            catch (Exception e)
            {
                // The failure is printed, and Main then returns normally instead of ending with an
                // unhandled exception.
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }
}
