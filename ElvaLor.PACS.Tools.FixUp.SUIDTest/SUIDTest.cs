/*
 * Checks whether a 64-bit hash from the native libcrc library stays unique across the studies in
 * the DicomWebDB database. Main builds a SUIDTest, whose constructor opens the SQL connection,
 * then calls run. run streams the patient ID and accession number of each study, joins them into
 * one key, hashes it and keeps the first key seen for each hash in mDict. Different keys with an
 * equal hash are logged and counted, and any exception reaches Main, which prints it.
 */
using System;
using System.CommandLine;
using System.CommandLine.DragonFruit;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElvaLor.PACS.Tools.FixUp.SUIDTest
{
	class Program
	{
		/// <summary>
		/// DragonFruit turns the db parameter into a command-line option naming the SQL Server,
		/// with "." as the local default.
		/// </summary>
		static void Main( string db = "." ) // defaults to local database
		{
			try
			{
				var tool = new SUIDTest( db );
				tool.run();
			}
			catch( Exception ex )
			{
				System.Console.WriteLine( "Error during execution of tool. Exception was:" );
				System.Console.WriteLine( ex.ToString() );
			}

		}
	}

	class SUIDTest
	{
		private SqlConnection mDB = null;
		[DllImport( "libcrc.dll", EntryPoint = "computeHash64", CharSet = CharSet.Unicode )]
		private static extern ulong computeHash64( string data );

		private TextWriter mLog = Console.Out;
		private Dictionary<ulong, string> mDict = new Dictionary<ulong, string>();

		public SUIDTest( string databaseServer )
		{
			mDB = ConnectDB( databaseServer );
		}

		private SqlConnection ConnectDB( string server )
		{
			var newConnection = new SqlConnection( String.Format( "Server={0};Database=DicomWebDB;integrated security=SSPI", server ) );

			try { newConnection.Open(); }
			catch( Exception )
			{
				WriteLine( "Error: Can't connect to server " + server );
				if( server != "." )
				{
					WriteLine( "Make sure administrator password is the same on all servers." );
				}

				// Rethrowing makes the constructor fail, so Main prints the exception.
				throw;
			}

			return newConnection;
		}

		private void WriteLine( string msg )
		{
			mLog.WriteLine( msg );

			// Make sure it gets out right away. In case we crash
			mLog.Flush();
		}

		public void run()
		{
			WriteLine( "Testing uniqueness of derived SUIDs..." );

			using var command = new SqlCommand(
				"select distinct PatientID, AccessionNumber, StudyKey from Patient P join Study S on P.PatientKey = S.PatientKey",
				mDB )
			{
				CommandType = CommandType.Text
			};
			// Closing the reader also closes the connection, which nothing else uses.
			using var reader = command.ExecuteReader( CommandBehavior.CloseConnection );

			var collisionsFound = 0;

			while( reader.Read() ) // iterate rows (studies) using this reader, one at a time
			{
				// Null columns become empty, so patient "P1" with a null accession number gives
				// the key "P1,,".
				var key = reader.IsDBNull( 0 ) ? String.Empty : reader.GetString( 0 );
				key += ",,";
				key += reader.IsDBNull( 1 ) ? String.Empty : reader.GetString( 1 );
				var studyKey = reader.GetInt32( 2 );

				var ui64Hash = computeHash64( key );
				if( mDict.ContainsKey( ui64Hash ) )
				{
					// An identical key, such as one patient and accession number shared by several
					// studies, hashes the same and is not a collision.
					if( key != mDict[ui64Hash] )
					{
						WriteLine( String.Format( "{0} and {1} have the same hash!", mDict[ui64Hash], key ) );

						collisionsFound++;
					}
				}
				else
				{
					mDict.Add( ui64Hash, key );
				}
			}

			if( collisionsFound == 0 )
			{
				// mDict.Count is the number of distinct hashes seen, not the number of rows read.
				WriteLine( String.Format( "No duplicate SUIDs found in {0} studies.", mDict.Count ) );
			}

			WriteLine( "Done." );
		}
	}
}
