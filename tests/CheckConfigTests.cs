/*
 * Integration tests that run CheckConfig against the render servers listed in the DicomWebConfig
 * row RenderServer/Servers. PacsServerProcess starts a local server that answers only inside its
 * using block. The tests cover the report table, a server that does not answer, repairing the row,
 * and the agreement check across servers.
 */
using System;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>CheckConfig against the render servers' /status on the PACS server stand-in.</summary>
    public class CheckConfigTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        [Fact]
        public void TablesTheRenderServersNamesTheSilentOneAndRepairsTheRows()
        {
            // Only one server process runs in this test, so the second entry, on port 8189, has
            // nothing behind it.
            t.Exec("update DicomWebConfig set Value = 'localhost;127.0.0.1:8189' where Domain = 'RenderServer' and Name = 'Servers'");
            string output, repaired;
            using (new PacsServerProcess(t))
            {
                output = t.Run("ElvaLor.PACS.Tools.FixUp.CheckConfig", "--db", ".", "--web-client-enabled");
                // --repair-mode 1 rewrites the row to the servers that answered, here only
                // localhost.
                repaired = t.Run("ElvaLor.PACS.Tools.FixUp.CheckConfig", "--repair-mode", "1");
            }

            Assert.Contains("| localhost ", output);
            Assert.Contains("7.2.1.0", output);
            Assert.Contains("2.4.0 (Build 17)", output);
            Assert.Contains("12 13", output);
            Assert.Contains("127.0.0.1:8189 does not answer.", output);
            Assert.Contains("Render servers set to: localhost", repaired);
            Assert.Equal("localhost", t.Scalar("select Value from DicomWebConfig where Domain = 'RenderServer' and Name = 'Servers'"));

            // This run comes after the server process has ended, so no server answers and the row
            // is left unchanged.
            Assert.Contains("No render server answers; RenderServer/Servers left as it is.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckConfig", "--repair-mode", "1"));
            Assert.Equal("localhost", t.Scalar("select Value from DicomWebConfig where Domain = 'RenderServer' and Name = 'Servers'"));
        }

        [Fact]
        public void NamesServersThatDisagree()
        {
            // Both entries name the local host with no port, and only one process runs, so
            // agreement is expected.
            t.Exec("update DicomWebConfig set Value = 'localhost;127.0.0.1' where Domain = 'RenderServer' and Name = 'Servers'");
            string agree;
            using (new PacsServerProcess(t))
            {
                agree = t.Run("ElvaLor.PACS.Tools.FixUp.CheckConfig");
            }
            Assert.Contains("All render servers agree.", agree);

            t.Exec("update DicomWebConfig set Value = 'localhost;127.0.0.1:8189' where Domain = 'RenderServer' and Name = 'Servers'");
            using (new PacsServerProcess(t))
            using (new PacsServerProcess(t, "--Urls=http://localhost:8189", "--RenderServer:ServerVersion=7.3.0.0"))
            {
                Assert.Contains("has version 7.", t.Run("ElvaLor.PACS.Tools.FixUp.CheckConfig"));
            }
        }
    }
}
