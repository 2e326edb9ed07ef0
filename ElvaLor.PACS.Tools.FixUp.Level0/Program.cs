/*
 * Program entry point; the System.CommandLine.DragonFruit package maps Main's parameters to --db,
 * --dryrun and --delete options. It configures FixupLevel0, runs it, and prints any exception to
 * the console instead of letting it escape.
 */
using System.CommandLine;
using System;
using System.Data.SqlClient;
using System.CommandLine.DragonFruit;

namespace ElvaLor.PACS.Tools.FixUp.Level0
{
    class Program
    {
        static void Main(string db = ".", bool dryrun = false, bool delete = false)
        {
            try
            {
                FixupLevel0 f = new FixupLevel0(db);
                f.DeleteMode = delete;
                f.DryRun = dryrun;
                f.run();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }

              
        }
    }
}
