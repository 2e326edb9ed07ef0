/*
 * Builds the tool for the given database server, sets delete mode and runs it, and prints any
 * exception that escapes.
 */
using System;

namespace ElvaLor.PACS.Tools.FixUp.FindOrphans
{
	class Program
	{
		static void Main(string db = ".", bool deleteOrphans = false)
        {
            try
            {
                FindOrphans cl = new FindOrphans(db);
                cl.Delete = deleteOrphans;
                cl.run();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
	}
}
