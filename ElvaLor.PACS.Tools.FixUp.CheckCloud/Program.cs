using System;

namespace ElvaLor.PACS.Tools.FixUp.CheckCloud
{
    class Program
    {
        /// <summary>
        /// Checks one accession number's files in the cloud, or works through a Validation queue table.
        /// </summary>
        static void Main(string db = ".", string accessionNumber = null, string table = null)
        {
            try
            {
                CheckCloud cc = new CheckCloud(db);
                if (accessionNumber != null)
                    cc.CheckAccessionNumber(accessionNumber);
                else if (table != null)
                    cc.CheckTable(table);
                else
                    Console.WriteLine("Give --accession-number or --table.");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during execution of tool. Exception was:");
                Console.WriteLine(e.ToString());
            }
        }
    }
}
