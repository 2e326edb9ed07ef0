/*
 * Holds one render host and, when asked, reads version details from its regular and mobile status
 * endpoints over HTTP. The constructor splits an optional ":port" off the host name and falls back
 * to fixed default ports. GetStatus then queries each enabled endpoint in turn, both through
 * GetRenderServerStatus, which turns the reply into a key-value map. Any failure is swallowed, so
 * the matching version properties stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaLor.PACS.Tools.FixUp.CheckConfig
{
    class RenderServer
    {
        /// <summary>
        /// Static, so every instance shares one client and its connections.
        /// </summary>
        public static HttpClient HttpClient = new HttpClient();

        public RenderServer(string hostName, int? mobilePort, bool regularEnabled, bool mobileEnabled)
        {
            Name = hostName;
            int portIndex = hostName.IndexOf(':');
            mRegularPort = 8180;
            if( portIndex >= 0 )
            {
                mHostName = hostName.Substring(0, portIndex);
                // A non-numeric port such as "host:abc" keeps the default 8180, while the host
                // name is still cut at the colon.
                if(int.TryParse(hostName.Substring(portIndex+1, hostName.Length - (portIndex + 1)), out int result) )
                {
                    mRegularPort = result;
                }
            }
            else
            {
                mHostName = hostName;
            }
            mMobilePort = mobilePort ?? 6110;

            RegularEnabled = regularEnabled;
            MobileEnabled = mobileEnabled;
        }

        public string Name { get; }

        public bool RegularEnabled { get; }

        public bool MobileEnabled { get; }

        public string RegularVersion { get; private set; }

        public string MobileVersion { get; private set; }

        public HashSet<string> ProtocolVersions { get; private set; }

        public async Task GetStatus()
        {
            if( RegularEnabled )
            {
                // The two requests run one after the other, not concurrently.
                await GetRenderServerVersion();
            }
            if( MobileEnabled )
            {
                await GetMobileServerVersion();
            }            
        }

        private async Task GetRenderServerVersion()
        {
            try
            {
                var status = await GetRenderServerStatus($"http://{mHostName}:{mRegularPort}/status");
                RegularVersion = status["SERVER_VERSION"];
                // If SERVER_VERSION is present but PROTOCOL_VERSIONS is missing, RegularVersion is
                // already set when this lookup throws, which leaves ProtocolVersions null.
                ProtocolVersions = status["PROTOCOL_VERSIONS"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            }
            catch( Exception)
            {
                // Do nothing
            }
        }

        private async Task GetMobileServerVersion()
        {
            try
            {
                var status = await GetRenderServerStatus($"http://{mHostName}:{mMobilePort}/status");
                // A missing key or a non-integer part throws and leaves MobileVersion null.
                // Example: parts 2, 1, 0 and 57 give "2.1.0 (Build 57)".
                int major = int.Parse(status["Version_0"]);
                int minor = int.Parse(status["Version_1"]);
                int revision = int.Parse(status["Version_2"]);

                int buildNumber = int.Parse(status["Version_3"]);
                if( buildNumber == 0 )
                {
                    // Snapshot build
                    MobileVersion = $"{major}.{minor}.{revision} (Snapshot)";
                }
                else
                {
                    MobileVersion = $"{major}.{minor}.{revision} (Build {buildNumber})";
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        private async Task<Dictionary<string, string>> GetRenderServerStatus(string url)
        {
            // Take separate approach to make error handling a bit more granular/easier to follow
            var response = await HttpClient.GetAsync(url);
            // Throws on a non-success status, and both callers catch it.
            response.EnsureSuccessStatusCode();

            string content = await response.Content.ReadAsStringAsync();
            string[] lines = content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var status = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach( var line in lines )
            {
                // Lines with no '=' or with more than one are skipped, and Trim also drops a
                // trailing '\r'. Keys match ignoring case, and a repeated key keeps its last
                // value.
                var kvp = line.Split('=');
                if( kvp.Length == 2 )
                {
                    status[kvp[0].Trim()] = kvp[1].Trim();
                }
            }

            return status;
        }

        private string mHostName;
        private int mRegularPort;
        private int mMobilePort;
    }
}
