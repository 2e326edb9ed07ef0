using System;

namespace ElvaLor.PACS.Tools.FixUp.Migrate
{
    class Program
    {
        /// <summary>
        /// Exceptions from setup or migration are printed in full rather than rethrown, so the
        /// process then ends without an error exit code.
        /// </summary>
        static void Main(string suid, string db = ".")
        {
            try
            {
                Migrate mig = new Migrate(db) { SUID = suid};
                mig.run();
            }
            catch (System.Exception exc)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(exc.ToString());
            }
        }
    }
}
