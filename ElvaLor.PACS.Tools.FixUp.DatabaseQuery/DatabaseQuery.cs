/*
 * Load-tests a PACS web front end with timed SOAP queries, using accession numbers read from a SQL
 * Server database. The constructor opens the database connection; run() then loads every non-null
 * accession number, closes the connection, and starts NumThreads threads that each call
 * QueryStudies NumIterations times. Each QueryStudies call times GetStudy on randomly chosen
 * accession numbers, and can also time GetSeries, a priors lookup and a login, then prints that
 * run's averages. The threads share the accession array, the Random instance, the run counter and
 * the log, and lock on the instance for the random draws and the report. After all threads finish,
 * single-threaded date-range queries follow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ElvaLor.PACS.Tools.FixUp.Commons.SOAP;
using ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession;

using wsb = ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser;

namespace ElvaLor.PACS.Tools.FixUp.DatabaseQuery
{
    class DatabaseQuery
    {
        /// <summary>
        /// Used only by GetAccessionNumbers and closed there, so the worker threads never touch the
        /// database.
        /// </summary>
        private SqlConnection mDB;
        private string[] mAccessionNumbers;
        /// <summary>
        /// Count of filled slots in mAccessionNumbers; random picks are bounded by this rather than
        /// by the array length.
        /// </summary>
        private int mNumAccessionNumbers;
        private int mNumStudies;
        private int mNumIterations;
        /// <summary>
        /// Shared run counter, incremented under lock so each completed QueryStudies call across
        /// all threads prints a distinct run number.
        /// </summary>
        private int mRun;
        private TextWriter mLog = Console.Out;

        Random rnd = new Random();

        private List<Thread> mThreads = new List<Thread>();

        private int mQueryMode = 1 + 2 + 4;

        public int NumThreads = 5;
        public int WaitTimeMSec = 500;
        public string User = "test";
        public string Password = "test";

        /// <summary>
        /// Opens the connection at once, so a bad server name fails here with the exception
        /// rethrown by ConnectDB.
        /// </summary>
        public DatabaseQuery(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
        }
        public int NumStudies
        {
            get { return mNumStudies; }
            set { mNumStudies = value; }
        }

        public int NumIterations
        {
            get { return mNumIterations; }
            set { mNumIterations = value; }
        }

        /// <summary>
        /// Bit flags that can be added together: the default 7 runs GetStudy, GetSeries and
        /// FindPriors, and 9 runs GetStudy plus a login at the start of each QueryStudies call.
        /// </summary>
        public int QueryMode             // 1 = GetStudy, 2 = GetSeries, 4 = FindPriors, 8 = Login
        {
            get { return mQueryMode; }
            set { mQueryMode = value; }
        }

        private SqlConnection ConnectDB(string server)
        {
            // Uses Windows authentication (SSPI), so the process account needs access to
            // DicomWebDB on the given server.
            SqlConnection db = new SqlConnection(String.Format("Server={0};Database=DicomWebDB;integrated security=SSPI", server));
            try
            {
                db.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to server " + server);
                if (server != ".")
                    WriteLine("Make sure administrator password is the same on all servers.");
                throw;
            }
            return db;
        }

        private void WriteLine(string msg)
        {
            mLog.WriteLine(msg);
            // Flushing after each line makes every message from every thread reach the output
            // immediately.
            mLog.Flush();
        }

        private void GetAccessionNumbers()
        {
            // Determine number of studies in database
            int NumOfStudies = 0;
            try
            {
                SqlCommand cmd = new SqlCommand("select count(1) from Study", mDB);
                cmd.CommandType = CommandType.Text;
                // Sizes the array before reading; any failure here ends the process with exit code
                // 1 instead of propagating to Main.
                NumOfStudies = (int)cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                WriteLine("Can't get number of studies.");
                WriteLine(e.Message);
                Environment.Exit(1);
            }
            WriteLine(String.Format("Found {0} studies in database.", NumOfStudies));

            // Allocate array for accession numbers
            try
            {
                mAccessionNumbers = new string[NumOfStudies];
            }
            catch (Exception e)
            {
                WriteLine("Can't allocate array of accession numbers.");
                WriteLine(e.Message);
                Environment.Exit(1);
            }

            try
            {
                WriteLine("Reading accession numbers...");
                using SqlCommand cmd = new SqlCommand("select AccessionNumber from Study", mDB);
                cmd.CommandType = CommandType.Text;

                using SqlDataReader reader = cmd.ExecuteReader();
                int ct = 0;
                // The count check stops the loop at the array size if more rows come back than
                // were counted.
                while (reader.Read() && (ct < NumOfStudies))
                {
                    // NULL accession numbers are skipped without advancing ct, so ct can end below
                    // NumOfStudies and the trailing slots stay null.
                    if (!reader.IsDBNull(0))
                    {
                        mAccessionNumbers[ct] = reader.GetString(0);
                        ++ct;
                    }
                }

                // With 95 of 100 rows non-null, ct is 95 and random picks range over 0..94, never
                // reaching the unfilled slots.
                mNumAccessionNumbers = ct;
                if (ct == 0)
                {
                    WriteLine("No accession numbers found in database.");
                    Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                WriteLine("Can't read accession numbers.");
                WriteLine(e.Message);
                Environment.Exit(1);
            }
            // The accession numbers are all the run needs from the database.
            mDB.Close();
        }


        /// <summary>
        /// Builds a query whose string fields are all "*" and whose date and time ranges span
        /// everything, so only the fields assigned afterwards narrow the search. Each call returns
        /// a new object, which lets QueryStudies change qry and priors_qry separately.
        /// </summary>
        private wsb.dtoStudyQuery CreateStudyQuery()
        {
            return new wsb.dtoStudyQuery
            {
                DeleteProtection = "*",
                ArchiveProtection = "*",
                OnlineState = "*",
                InterpretationPriority = "*",
                InterpretationStatus = "*",
                QCStatus = "*",
                BodyPartsInStudyWanted = false,
                CompleteStudyOnly = false,
                IncludeStudiesFromMappedPatientIDs = false,
                SortOrder = wsb.SortOrders.ascending,
                SortCriterion = wsb.StudySortCriterions.PatientName,
                InsertionFrom = 0,
                InsertionTo = 99991231,
                BirthFrom = 0,
                BirthTo = 99991231,
                InstitutionName = "*",
                PatientLocation = "*",
                ReadingPhysician = "*",
                PerformingPhysiciansName = "*",
                ReferringPhysiciansName = "*",
                PatientComments = "*",
                RequestedProcedureID = "*",
                AccessionNumber = "*",
                BodyPart = "*",
                StudyInstanceUID = "*",
                StudyDescription = "*",
                StudyID = "*",
                IssuerOfPatientID = "*",
                PatientID = "*",
                PatientName = "*",
                SeriesDescription = "*",
                SeriesInstanceUID = "*",
                Modality = "*",
                StudyTimeFrom = 0,
                StudyTimeTo = 235959,
                StudyFrom = 0,
                StudyTo = 99991231,
                LoginName = "dw_administrator",
                Count = -10,
                MandatoryLabels = new string[0],
                ExcludedLabels = new string[0],
                CommonLabels = new string[0]
            };
        }

        private wsb.dtoSeriesQuery CreateSeriesQuery()
        {
            return new wsb.dtoSeriesQuery
            {
                LoginName = "",
                ImageFilter = "2D",
                ReturnImageData = true,
                ReturnVolumeData = true,
                SeriesInstanceUID = "*"
            };
        }

        private void QueryStudies()
        {
            if ((mQueryMode & 8) != 0)
                Login();

            long totalStudyTime = 0;
            long minStudyTime = 1000000;
            long maxStudyTime = 0;

            long totalSeriesTime = 0;
            long minSeriesTime = 1000000;
            long maxSeriesTime = 0;

            long totalPriorsTime = 0;
            long minPriorsTime = 1000000;
            long maxPriorsTime = 0;

            long totalPriors = 0;

            //Connect to the server
            Stopwatch w = new Stopwatch();

            // Each QueryStudies call creates its own client and query objects, so threads share no
            // SOAP state; the client is disposed when the method returns.
            using var browser = new wsb.wsBrowserServiceSoapClient(wsb.wsBrowserServiceSoapClient.EndpointConfiguration.wsBrowserServiceSoap, "http://localhost:8180/ws/wsBrowser/wsBrowser.asmx");
            wsb.dtoStudyQuery qry = CreateStudyQuery();
            wsb.dtoSeriesQuery seriesqry = CreateSeriesQuery();

            wsb.dtoStudyQuery priors_qry = CreateStudyQuery();
            // The priors query keeps AccessionNumber as "*" and is narrowed to one patient per
            // iteration by PatientID and IssuerOfPatientID.
            priors_qry.IncludeStudiesFromMappedPatientIDs = true;

            for (int i = 0; i < mNumStudies; ++i)
            {
                // Select a new accession number with every iteration of the loop
                int accNum = 0;

                // With WaitTimeMSec 500 the base wait is 250 and the random part is 0..199 times
                // 500 / 100, giving 0..995, so each sleep lasts 250..1245 ms; with 0 there is no
                // wait.
                int waitTime = WaitTimeMSec / 2;

                lock (this)
                {
                    // At least one accession number was read, or the tool has stopped.
                    accNum = rnd.Next(0, mNumAccessionNumbers);
                    waitTime += rnd.Next(0, 200) * WaitTimeMSec / 100;
                }

                // qry is reused, and only its AccessionNumber changes between iterations.
                qry.AccessionNumber = mAccessionNumbers[accNum];

                // Wait before trying to execute the query to avoid having all threads executing the query at the same time.
                Thread.Sleep(waitTime);

                // With bit 1 clear the method returns after the first sleep, printing nothing and
                // leaving mRun unchanged; GetSeries and priors both depend on the GetStudy result.
                if ((mQueryMode & 1) == 0)
                    return;

                // Reset before each call, so ElapsedMilliseconds covers only that one service
                // call.
                w.Reset();
                w.Start();
                wsb.dtoStudyQueryResult res = browser.GetStudy(qry);
                w.Stop();

                long t = w.ElapsedMilliseconds;

                totalStudyTime += t;
                if (t < minStudyTime) minStudyTime = t;
                if (t > maxStudyTime) maxStudyTime = t;

                if ((mQueryMode & 2) != 0)
                {
                    // The first study in the result supplies the series query's key; if nothing
                    // was found, key 1 is used.
                    if (res.dtoStudyList.Length > 0)
                        seriesqry.StudyKey = res.dtoStudyList[0].StudyKey;
                    else
                        seriesqry.StudyKey = 1;

                    w.Reset();
                    w.Start();
                    browser.GetSeries(seriesqry);
                    w.Stop();

                    t = w.ElapsedMilliseconds;

                    totalSeriesTime += t;
                    if (t < minSeriesTime) minSeriesTime = t;
                    if (t > maxSeriesTime) maxSeriesTime = t;
                }

                // A priors lookup needs a patient from the GetStudy result, so iterations with an
                // empty result skip it and add no priors time.
                if (((mQueryMode & 4) != 0) && (res.dtoStudyList.Length > 0))
                {
                    priors_qry.PatientID = res.dtoStudyList[0].PatientID;
                    priors_qry.IssuerOfPatientID = res.dtoStudyList[0].IssuerOfPatientID;

                    w.Reset();
                    w.Start();
                    wsb.dtoStudyQueryResult priorsResult = browser.GetStudy(priors_qry);
                    w.Stop();

                    t = w.ElapsedMilliseconds;

                    // Counts every study returned for the patient; 250 studies over 100 iterations
                    // prints 2.5 studies per patient.
                    totalPriors += priorsResult.dtoStudyList.Length;

                    totalPriorsTime += t;
                    if (t < minPriorsTime) minPriorsTime = t;
                    if (t > maxPriorsTime) maxPriorsTime = t;
                }
            }

            lock (this)
            {
                // The lock keeps each run's two or three report lines together when several
                // threads finish at the same time.
                int run = ++mRun;

                // Averages use integer division by mNumStudies, so 12345 ms over 100 studies
                // prints 123.
                WriteLine(String.Format("Run {0}:  GetStudy    {1,4} msec ({2}..{3})", run, totalStudyTime / mNumStudies, minStudyTime, maxStudyTime));

                if ((mQueryMode & 2) != 0)
                    WriteLine(String.Format("Run {0}:  GetSeries   {1,4} msec ({2}..{3})", run, totalSeriesTime / mNumStudies, minSeriesTime, maxSeriesTime));

                if ((mQueryMode & 4) != 0)
                    WriteLine(String.Format("Run {0}:  FindPriors  {1,4} msec ({2}..{3}, {4:0.0} studies per patient)", run, totalPriorsTime / mNumStudies, minPriorsTime, maxPriorsTime, (float)totalPriors / mNumStudies));
            }
        }

        private void QueryStudyDates(int numDays)
        {
            //Connect to the server
            using var browser = new wsb.wsBrowserServiceSoapClient(wsb.wsBrowserServiceSoapClient.EndpointConfiguration.wsBrowserServiceSoap, "http://localhost:8180/ws/wsBrowser/wsBrowser.asmx");
            wsb.dtoStudyQuery qry = CreateStudyQuery();

            DateTime date = DateTime.Now;

            Stopwatch w = new Stopwatch();

            long totalTime = 0;
            long minTime = 1000000;
            long maxTime = 0;
            long totalStudies = 0;

            // NumIterations 3 gives 30 queries per window size.
            long numQueries = NumIterations * 10;

            WriteLine(String.Format("\nQuerying for study date ({2} runs, {0} {1})...", numDays, (numDays == 1) ? "day" : "days", numQueries));

            for (int i = 0; i < numQueries; ++i)
            {
                // For numDays 7 and i 0 the window runs from 7 days ago to yesterday; each later i
                // shifts it one day further back, so consecutive windows overlap when numDays is
                // above 1.
                string fromDate = date.AddDays(-i - numDays).ToString("yyyyMMdd");
                string toDate = date.AddDays(-i - 1).ToString("yyyyMMdd");

                // The yyyyMMdd string becomes an eight-digit integer in the same form as the
                // 0..99991231 ranges set in CreateStudyQuery.
                qry.StudyFrom = Convert.ToInt32(fromDate);
                qry.StudyTo = Convert.ToInt32(toDate);

                w.Reset();
                w.Start();
                wsb.dtoStudyQueryResult res = browser.GetStudy(qry);
                w.Stop();

                long t = w.ElapsedMilliseconds;

                totalTime += t;
                if (t < minTime) minTime = t;
                if (t > maxTime) maxTime = t;

                totalStudies += res.dtoStudyList.Length;
            }

            // Placeholder 0 is the average study count and 1 the average time; both use integer
            // division by numQueries.
            WriteLine(String.Format("{1,4} msec ({2}..{3}) per query, found {0} studies on average", totalStudies / numQueries, totalTime / numQueries, minTime, maxTime));
        }

        /// <summary>
        /// The timing includes creating the session client, and the returned status code is printed
        /// without being checked.
        /// </summary>
        private void Login()
        {
            //Connect to the server
            Stopwatch w = new Stopwatch();
            w.Reset();
            w.Start();

            // This is a different service (session) at a different endpoint from the browser
            // queries.
            using var ws = new wsSessionServiceSoapClient(wsSessionServiceSoapClient.EndpointConfiguration.wsSessionServiceSoap, "http://localhost/ws/wsClient/wsSession.asmx");
            dtoLaunch3DSession dtoLaunch = new dtoLaunch3DSession();

            dtoLaunch.ClearPassword = Password;
            dtoLaunch.UserName = User;
            dtoLaunch.HostName = "localhost";
            dtoLaunch.ClientVersion = "7.1.6.0 TEST";
            dtoLaunch.Language = "[5.8.0.9]";
            dtoLaunch.SessionType = 6;
            dtoLaunch.IP = "127.0.0.1";

            // Launch a 3D session
            dtoLaunch3DSessionResult res = ws.Launch3DSession(dtoLaunch);

            w.Stop();

            long t = w.ElapsedMilliseconds;

            WriteLine(String.Format("Login: {0} msec (code {1})", t, res.StatusCode));
        }

        private void QueryStudiesRepeatedly()
        {
            for (int i = 0; i < mNumIterations; ++i)
                QueryStudies();
        }

        public void run()
        {
            // Must run first: the worker threads index mAccessionNumbers and depend on
            // mNumAccessionNumbers being at least 1.
            GetAccessionNumbers();

            WriteLine("");
            WriteLine("Query database...");
            // All threads run the same method on this instance and share its fields.
            for (int i = 0; i < NumThreads; ++i)
                mThreads.Add(new Thread(this.QueryStudiesRepeatedly));

            for (int i = 0; i < NumThreads; ++i)
                mThreads[i].Start();

            // Joining all threads first makes the date-range queries run alone, without concurrent
            // load.
            for (int i = 0; i < NumThreads; ++i)
                mThreads[i].Join();

            // Query dates

            if ((mQueryMode & 1) != 0)
            {
                // Window sizes of 1, 7, 14 and 30 days, each timed over NumIterations * 10
                // queries.
                QueryStudyDates(1);
                QueryStudyDates(7);
                QueryStudyDates(14);
                QueryStudyDates(30);
            }

            WriteLine("");
            WriteLine("Done.");
        }
    }
}
