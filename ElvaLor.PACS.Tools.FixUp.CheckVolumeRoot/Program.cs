/*
 * Entry point: builds the checker for a database server (default ".", the local one), applies the
 * options and runs it.
 */
using System;

namespace ElvaLor.PACS.Tools.FixUp.CheckVolumeRoot
{
    class Program
    {
        static void Main(string db = ".", bool delete = false, bool dryrun = false, bool verify = false)
        {
            try
            {
                CheckVolumeRoot checkVolumeRoot = new CheckVolumeRoot(db);
                checkVolumeRoot.DeleteMode = delete;
                checkVolumeRoot.DryRun = dryrun;
                checkVolumeRoot.Verify = verify;
                checkVolumeRoot.run();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
