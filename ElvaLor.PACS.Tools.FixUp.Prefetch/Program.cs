/*
 * Command-line entry point whose parameters DragonFruit exposes as options. It connects to the
 * given server, copies the options into PrefetchStudies, runs it and prints any exception.
 */
using System;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.DragonFruit;

namespace ElvaLor.PACS.Tools.FixUp.Prefetch
{
    class Program
    {
        static void Main(string db=".", int startDate=0, int stopDate=-1, int maxNumSeries=0)
        {
            try
            {
                PrefetchStudies prefetchStudies = new PrefetchStudies(db);
                prefetchStudies.StartDate = startDate;
                // -1 means a single day, ending on startDate; if both are left at their defaults
                // both become 0, and run turns them into today.
                prefetchStudies.StopDate = (stopDate==-1) ? startDate : stopDate;
                prefetchStudies.MaxNum = maxNumSeries;

                prefetchStudies.run();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }
}
