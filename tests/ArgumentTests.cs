/*
 * Unit tests of command-line handling. They check that ServerInfo splits an optional
 * "user:password@server" argument into parts and a connection string. They also check that
 * Configuration.ParseCommandLineArguments collects the servers, the mode and the auto-preserve
 * values, and returns null for bad input.
 */
using ElvaLor.PACS.Tools;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void ServerInfoSplitsCredentialsFromServer()
        {
            // Both the password and the full text contain '@', yet the server is pacs1 and the
            // password pa@ss, so the server is split off at the last '@'.
            var withLogin = new ServerInfo("sa:pa@ss@pacs1");
            Assert.Equal("pacs1", withLogin.Server);
            Assert.Equal("sa", withLogin.UserID);
            Assert.Equal("pa@ss", withLogin.Password);
            Assert.Equal("Server=pacs1;Database=DicomWebDB;User ID=sa;Password=pa@ss", withLogin.ConnectionString);

            // Without credentials, UserID stays null and the connection string uses integrated
            // security in place of User ID and Password.
            var plain = new ServerInfo("pacs2");
            Assert.Equal("pacs2", plain.Server);
            Assert.Null(plain.UserID);
            Assert.Equal("Server=pacs2;Database=DicomWebDB;Integrated Security=SSPI", plain.ConnectionString);
        }

        [Fact]
        public void ConsistencyArgumentsCollectServersAndMode()
        {
            var config = Configuration.ParseCommandLineArguments(new[] { "--db", "a", "--db", "u:p@b", "--auto-preserve", "admin", "Radiology" });
            Assert.Equal(Configuration.ExecutionMode.AutoPreserve, config.Mode);
            Assert.Equal(new[] { "a", "b" }, config.DatabaseServers.ConvertAll(s => s.Server));
            Assert.Equal("admin", config.UserLoginForAutoPreserve);
            Assert.Equal("Radiology", config.DepartmentForAutoPreserve);

            // With no arguments, the mode is Analyze and the server list holds only the local
            // server ".".
            var defaults = Configuration.ParseCommandLineArguments(new string[0]);
            Assert.Equal(Configuration.ExecutionMode.Analyze, defaults.Mode);
            Assert.Equal(".", Assert.Single(defaults.DatabaseServers).Server);
        }

        [Fact]
        public void ConsistencyArgumentsRefuseMissingPreserveValuesAndTwoModes()
        {
            // --auto-preserve needs both a login and a department, so one value gives null; naming
            // two modes also gives null.
            Assert.Null(Configuration.ParseCommandLineArguments(new[] { "--auto-preserve", "admin" }));
            Assert.Null(Configuration.ParseCommandLineArguments(new[] { "--auto-delete", "--interactive" }));
        }
    }
}
