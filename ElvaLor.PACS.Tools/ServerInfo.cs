/*
 * Splits a server spec such as "user:password@server", or a bare "server", into its parts and
 * builds a connection string for DicomWebDB, using the given login when a user ID is present and
 * Windows integrated security otherwise.
 */
using System;
using System.Data.Common;
using System.Text;

namespace ElvaLor.PACS.Tools
{
    /// <summary>
    ///     Class to manage the server information
    /// </summary>
    public class ServerInfo
    {
        public string Server;
        public string UserID;
        public string Password;

        public ServerInfo(string str)
        {
            // The last '@' is used, so an '@' inside the password stays in it: "sa:p@ss@host"
            // gives Server "host", UserID "sa", Password "p@ss". With no '@', atsign is -1 and
            // Server is the whole string.
            int atsign = str.LastIndexOf('@');
            Server = str.Substring(atsign + 1, str.Length - atsign - 1);
            int colon = str.IndexOf(':');
            // A colon at index 0 (empty user) or after the '@', as in "host:1433", leaves UserID
            // and Password null.
            if(colon > 0 && colon < atsign)
            {
                UserID = str.Substring(0, colon);
                Password = str.Substring(colon + 1, atsign - colon - 1);
            }
        }

        public string ConnectionString
        {
            get
            {
                StringBuilder str = new StringBuilder(256);
                str.Append("Server=").Append(Server);
                str.Append(";Database=DicomWebDB");

                if(!string.IsNullOrEmpty(UserID))
                {
                    // Quoted where needed, so ';', '=' or quotes in a credential stay part of it.
                    DbConnectionStringBuilder.AppendKeyValuePair(str.Append(';'), "User ID", UserID);
                }
                else
                {
                    str.Append(";Integrated Security=SSPI");
                }

                if(!string.IsNullOrEmpty(Password))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(str.Append(';'), "Password", Password);
                }

                return str.ToString();
            }
        }
    }
}
