/*
 * Starts the PacsServer build that matches the test's configuration with dotnet, pointed at the
 * test's data folder. It gathers the server's stdout and stderr into one buffer and returns only
 * after /status answers with success. Dispose kills the process tree. Printed waits for a line the
 * server logs after it has answered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Starts the PACS server stand-in on the test's databases and stops it again.</summary>
    public class PacsServerProcess : IDisposable
    {
        readonly Process mProcess;
        readonly StringBuilder mOutput = new StringBuilder();

        public PacsServerProcess(ToolRunner t, params string[] settings)
        {
            // Picks Release when the test binaries sit under a Release folder, otherwise Debug, so
            // the server build matches the tests.
            string config = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            string dir = Path.Combine(ToolRunner.Root, "stubs", "PacsServer", "bin", config, "net10.0");
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(dir, "PacsServer.dll"));
            foreach (var s in settings) psi.ArgumentList.Add(s);
            psi.Environment["PACS_SQL_DATA"] = t.Dir;
            mProcess = Process.Start(psi);
            // Output events arrive on other threads, so every access to the buffer takes the lock.
            mProcess.OutputDataReceived += (s, e) => { lock (mOutput) mOutput.AppendLine(e.Data); };
            mProcess.ErrorDataReceived += (s, e) => { lock (mOutput) mOutput.AppendLine(e.Data); };
            mProcess.BeginOutputReadLine();
            mProcess.BeginErrorReadLine();
            // a server started on other ports is ready when the first of them answers
            string url = Array.Find(settings, s => s.StartsWith("--Urls="))?.Substring(7).Split(';')[0] ?? "http://localhost:8180";
            using (var http = new HttpClient())
            {
                // Polls up to 100 times, 200 ms apart, about 20 seconds in all. Refused
                // connections surface through .Result as AggregateException, and non-success
                // answers simply retry.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        if (http.GetAsync(url + "/status").Result.IsSuccessStatusCode) return;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(200);
                }
            }
            // On timeout the process is killed before the exception, which carries everything the
            // server printed.
            Dispose();
            throw new InvalidOperationException("PACS server stand-in did not start: " + Output);
        }

        public string Output { get { lock (mOutput) return mOutput.ToString(); } }

        /// <summary>Whether the server printed the line (its output arrives a moment after the answer).</summary>
        public bool Printed(string line)
        {
            // Polls for up to 50 × 100 ms. Carriage returns are stripped and "\n" appended, so the
            // text must end a printed line.
            for (int i = 0; i < 50 && !Output.Replace("\r", "").Contains(line + "\n"); i++) Thread.Sleep(100);
            return Output.Replace("\r", "").Contains(line + "\n");
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, then waits for it to exit.
            mProcess.Kill(true);
            mProcess.WaitForExit();
        }
    }
}
