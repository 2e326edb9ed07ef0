/*
 * Reads the render server list and mobile port from the DicomWebConfig rows, builds one
 * RenderServer per entry and fetches all their statuses at once. It prints a table of versions per
 * server, then a list of findings: servers that do not answer, servers with no mobile service when
 * the web client is enabled, and values that differ from the majority. In RemoveUnreachable mode
 * it rewrites RenderServer/Servers to keep only the servers that answered, unless none answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaLor.PACS.Tools.FixUp.Commons;

namespace ElvaLor.PACS.Tools.FixUp.CheckConfig
{
    /// <summary>
    /// What a repair mode mends in the configuration rows.
    /// </summary>
    enum RepairEnum
    {
        None = 0,
        /// <summary>Drop the render servers that do not answer from RenderServer/Servers.</summary>
        RemoveUnreachable = 1,
    }

    /// <summary>
    /// Checks the render servers configured in DicomWebConfig (domain RenderServer: Servers, a ';'
    /// separated list of host[:port], and MobilePort) against what their /status pages report.
    /// </summary>
    class CheckConfig : BaseTool
    {
        /// <summary>
        /// Passed to every RenderServer, and also turns on the check for a missing mobile service.
        /// </summary>
        public bool WebClientEnabled = false;
        public RepairEnum RepairMode = RepairEnum.None;

        public CheckConfig(string db)
            : base(db)
        {
        }

        /// <summary>
        /// Names the servers whose value differs from the one most servers report.
        /// </summary>
        private void CompareValues(List<RenderServer> servers, Func<RenderServer, string> value, string what, List<string> findings)
        {
            // Servers with a null value are left out, so a server that does not answer is not also
            // reported as disagreeing. With at most one distinct value left, nothing is reported.
            var answering = servers.Where(s => value(s) != null).ToList();
            if (answering.Select(value).Distinct().Count() <= 1)
                return;
            // The most frequent value wins. For example, versions A, B, A give A as common, and
            // only the server with B is reported. On a tie, the value seen first in the server
            // order wins, because GroupBy keeps first-seen order and OrderByDescending is stable.
            string common = answering.GroupBy(value).OrderByDescending(g => g.Count()).First().Key;
            foreach (var server in answering.Where(s => value(s) != common))
                findings.Add(string.Format("{0} has {1} {2}, the others {3}.", server.Name, what, value(server), common));
        }

        public void run()
        {
            string configured = getDicomWebConfig("RenderServer", "Servers");
            int mobilePort;
            // A missing or non-numeric MobilePort gives every server a null port.
            int? port = int.TryParse(getDicomWebConfig("RenderServer", "MobilePort"), out mobilePort) ? mobilePort : (int?)null;
            // Empty entries, such as those from ";;" or a trailing ';', are dropped, and each name
            // is trimmed.
            List<RenderServer> servers = configured.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => new RenderServer(name.Trim(), port, true, WebClientEnabled)).ToList();
            if (servers.Count == 0)
            {
                WriteLine("No render servers configured.");
                return;
            }
            // All status requests run concurrently. Wait blocks until every one finishes, so the
            // properties read below are filled in. A failing request surfaces as an
            // AggregateException.
            Task.WhenAll(servers.Select(s => s.GetStatus())).Wait();

            DrawTable table = new DrawTable();
            table.AddHeader("Render server", false);
            table.AddHeader("Regular version", true);
            table.AddHeader("Mobile version", true);
            table.AddHeader("Protocol versions", false);
            foreach (var server in servers)
            {
                table.AddRow(new List<string>
                {
                    server.Name,
                    server.RegularVersion ?? "-",
                    server.MobileVersion ?? "-",
                    server.ProtocolVersions == null ? "-" : string.Join(" ", server.ProtocolVersions.OrderBy(p => p))
                });
            }
            WriteLine(table.Draw());

            List<string> findings = new List<string>();
            foreach (var server in servers.Where(s => s.RegularVersion == null))
                findings.Add(server.Name + " does not answer.");
            if (WebClientEnabled)
            {
                foreach (var server in servers.Where(s => s.RegularVersion != null && s.MobileVersion == null))
                    findings.Add(server.Name + " has no web client (mobile) service.");
            }
            CompareValues(servers, s => s.RegularVersion, "version", findings);
            CompareValues(servers, s => s.MobileVersion, "mobile version", findings);
            // The protocol versions are sorted before joining, so a different reporting order does
            // not count as a difference.
            CompareValues(servers, s => s.ProtocolVersions == null ? null : string.Join(" ", s.ProtocolVersions.OrderBy(p => p)), "protocol versions", findings);
            foreach (string finding in findings)
                WriteLine(finding);
            if (findings.Count == 0)
                WriteLine("All render servers agree.");

            // This check comes first so the setting is never rewritten to an empty list.
            if (RepairMode == RepairEnum.RemoveUnreachable && servers.All(s => s.RegularVersion == null))
                WriteLine("No render server answers; RenderServer/Servers left as it is.");
            else if (RepairMode == RepairEnum.RemoveUnreachable && servers.Any(s => s.RegularVersion == null))
            {
                // Keeps the configured order of the servers that answered.
                string repaired = string.Join(";", servers.Where(s => s.RegularVersion != null).Select(s => s.Name));
                setDicomWebConfig("RenderServer", "Servers", repaired);
                WriteLine("Render servers set to: " + repaired);
            }
            WriteLine("Done.");
        }
    }
}
