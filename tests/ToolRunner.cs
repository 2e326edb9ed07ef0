/*
 * Gives each test its own temp data folder and runs tools and T-SQL against it. A tool is started
 * from its built dll with dotnet, with environment variables that point its SQL data, UNC shares
 * and storage host at this folder and port 8180. Each SQL helper opens a new connection per call
 * and binds its values by position. Dispose removes the folder.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>
    /// A fresh stand-in data folder per test: fills its databases and starts the tools in it as a user would.
    /// </summary>
    public class ToolRunner : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pacs-test-" + Guid.NewGuid().ToString("N"));

        public ToolRunner()
        {
            Directory.CreateDirectory(Dir);
        }

        /// <summary>
        /// Walks up from the test binaries' folder until one holds ElvaLor.PACS.Tools.sln; tool and
        /// server paths are built from that folder.
        /// </summary>
        static string FindRoot()
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "ElvaLor.PACS.Tools.sln"))) d = d.Parent;
            return d.FullName;
        }

        /// <summary>Starts the program of the given folder (e.g. "ElvaLor.PACS.Tools.FixUp.Prefetch") with the given options.</summary>
        public string Run(string folder, params string[] args) => RunWithInput(folder, null, args);

        public string RunWithInput(string folder, string input, params string[] args)
        {
            string dir = Path.Combine(Root, folder);
            // The tool folder must hold exactly one .csproj, or Single throws. Its name is also
            // the dll name.
            string name = Path.GetFileNameWithoutExtension(Directory.GetFiles(dir, "*.csproj").Single());
            string config = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            psi.ArgumentList.Add(Path.Combine(dir, "bin", config, "net10.0", name + ".dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["PACS_SQL_DATA"] = Dir;
            psi.Environment["WINFS_UNC_ROOT"] = Path.Combine(Dir, "unc");
            psi.Environment["STORAGE_EMULATOR_HOST"] = "localhost:8180";
            // The tool loads libwinfs.so and other libraries from stubs/Windows/bin inside the
            // repository root.
            psi.Environment["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs", "Windows", "bin");
            psi.Environment["LD_PRELOAD"] = Path.Combine(Root, "stubs", "Windows", "bin", "libwinfs.so");
            using (var p = Process.Start(psi))
            {
                // Stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill and block the tool. Stdin is closed after any input, so a tool reading
                // it sees its end.
                var err = p.StandardError.ReadToEndAsync();
                if (input != null) p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                // Fails the test after 3 minutes. The result is stdout followed by stderr.
                Assert.True(p.WaitForExit(180000), "tool did not finish");
                return output + err.Result;
            }
        }

        SqlConnection Open(string server, string db)
        {
            // Gives the test process the same PACS_SQL_DATA as the tools before connecting; the
            // connection string names only the server and database.
            Environment.SetEnvironmentVariable("PACS_SQL_DATA", Dir);
            var c = new SqlConnection("Server=" + server + ";Database=" + db);
            c.Open();
            return c;
        }

        /// <summary>Runs T-SQL on a stand-in database; values are passed as @p0, @p1, ...</summary>
        public void Exec(string sql, params object[] values) => ExecOn(".", "DicomWebDB", sql, values);

        public void ExecOn(string server, string db, string sql, params object[] values)
        {
            using (var c = Open(server, db))
            using (var cmd = new SqlCommand(sql, c))
            {
                // Values bind to @p0, @p1, ... by position, and null becomes DBNull.Value.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql, params object[] values) => ScalarOn(".", "DicomWebDB", sql, values);

        public object ScalarOn(string server, string db, string sql, params object[] values)
        {
            using (var c = Open(server, db))
            using (var cmd = new SqlCommand(sql, c))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs on DicomWebDB and converts the first column of the first row to int, as for a
        /// count(*).
        /// </summary>
        public int Count(string sql, params object[] values) => Convert.ToInt32(Scalar(sql, values));

        /// <summary>CRC-32 of a file's bytes, as the archive's JBFileMappings.Checksum holds it.</summary>
        public static uint Crc32(byte[] data)
        {
            // Standard reflected CRC-32: start at all ones, xor each byte in, then shift 8 times,
            // xoring 0xEDB88320 whenever a 1 bit drops out, and invert at the end. The ASCII bytes
            // "123456789" give 0xCBF43926.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        public void Dispose()
        {
            // Only an IOException from deleting is ignored, so a file still in use at the end does
            // not fail the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
