/*
 * Builds an UpdateSUIDs tool from the database argument, queue limit and start and stop times,
 * then runs it; any exception is printed to the console rather than propagated.
 */
using System;

namespace ElvaLor.PACS.Tools.FixUp.UpdateSUIDs
{
    class Program
    {
        static void Main(
            string db = ".",
            int max = 0,
            TimeSpan startTime = default,
            TimeSpan stopTime = default
            ) {
            try {
                // A max of zero or below falls back to 500; for example max=0 gives a limit of 500
                // and max=50 gives 50.
                var tool = new UpdateSUIDs(db)
                {
                    MaxNumJobs = max > 0 ? max : 500,
                    mStartTime = startTime,
                    mStopTime = stopTime
                };
                tool.run();
            } catch (Exception exc) {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(exc.ToString());
            }
        }
    }
}
