/*
 * Maps the command-line options onto the fields of one CheckDicomTags instance and runs its check
 * once, printing any failure.
 */
using System;
using System.CommandLine.DragonFruit;

namespace ElvaLor.PACS.Tools.FixUp.CheckDicomTag
{
    class Program
    {
        /// <summary>
        /// DragonFruit turns each parameter into a command-line option, so renaming a parameter
        /// renames its option; omitted options keep these defaults, such as db being the current
        /// directory and both times being zero.
        /// </summary>
        static void Main(
                            string db=".",
                            TimeSpan startTime = new TimeSpan(),
                            TimeSpan stopTime = new TimeSpan(),
                            bool deleteMode = false,
                            bool checkStudyDateTime = false,
                            string uid = null,
                            bool verify = false
        )
        {
            // Any exception is printed here rather than propagated; the exit code 1 still tells a
            // calling script that the run failed.
            try
            {
                // The object initializer assigns every field before run is called, so run sees all
                // the options.
                new CheckDicomTags(db)
                {
                    mStartTime = startTime,
                    mStopTime = stopTime,
                    mDeleteInconsistentStudies = deleteMode,
                    mCheckStudyDateTime = checkStudyDateTime,
                    mStudyInstanceUID = uid,
                    mVerifyAllFiles = verify
                }.run();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(exception.ToString());
                Environment.ExitCode = 1;
            }
        }
    }
}
