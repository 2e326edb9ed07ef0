using System.CommandLine;

namespace ElvaLor.PACS.Tools.FixUp.DatabaseQuery
{
    class Program
    {
        /// <summary>
        /// DatabaseQuery
        /// </summary>
        /// <param name="db">Database server</param>
        /// <param name="numStudies">Number of accession numbers used for test</param>
        /// <param name="numIter">Number of repetitions for one thread</param>
        /// <param name="queryMode">Query Mode: 1 = GetStudy, 2 = GetSeries, 4 = Find Priors, 8 = Login</param>
        /// <param name="numThreads">Number of threads</param>
        /// <param name="waitTimeMSec">Wait time between two queries</param>
        /// <param name="user">WebAppSvc user name</param>
        /// <param name="password">WebAppSvc password</param>
        static void Main(string db = ".", int numStudies = 100, int numIter = -1, int queryMode = 1+2+4, int numThreads = 1, int waitTimeMSec = 0, string user = "test", string password = "test")
        {
            try
            {
                // Main execution
                DatabaseQuery dq = new DatabaseQuery(db)
                {
                    NumStudies = numStudies,
                    NumIterations = (numIter > 0) ? numIter : 3,
                    QueryMode = queryMode,
                    NumThreads = numThreads,
                    WaitTimeMSec = waitTimeMSec,
                    User = user,
                    Password = password
                };

                dq.run();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error during execution of tool. Exception was:");
                System.Console.WriteLine(e.ToString());
            }
        }
    }
}
