/*
 * Builds a configuration check for the db path with web-client and repair options, runs it, and
 * prints any exception instead of letting it escape.
 */
using System;

namespace ElvaLor.PACS.Tools.FixUp.CheckConfig
{
    class Program
    {
        static void Main(string db = ".", bool webClientEnabled = false, int repairMode = 0)
        {
            try
            {
                // The integer repairMode is cast straight to RepairEnum, so a value with no
                // matching member still passes through.
                new CheckConfig(db)
                    { WebClientEnabled = webClientEnabled, RepairMode = (RepairEnum) repairMode}.run();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }
}
