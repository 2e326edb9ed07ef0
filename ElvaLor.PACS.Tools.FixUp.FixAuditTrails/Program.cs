using System;
using System.CommandLine;
using System.Threading.Tasks;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    class Program
    {
        /// <param name="server">Management server name (default is '.')</param>
        /// <param name="checkOnly">Standalone run - check only, no database results</param>
        /// <param name="skipDb">Skip database check</param>
        static async Task<int> Main(string server = ".", bool checkOnly = false, bool skipDb = false)
        {
            var app = new FixAuditTrails(server) { DryRun = checkOnly, SkipDbCheck = skipDb };
            // run catches its own exceptions, so the exit code is always 0.
            await Task.Run(() => app.run());
            return 0;
        }
    }
}
