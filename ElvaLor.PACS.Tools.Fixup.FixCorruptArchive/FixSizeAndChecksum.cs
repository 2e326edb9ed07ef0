/*
 * Repairs archive database records that a separate validation pass has flagged. It runs up to four
 * independent jobs, chosen by option flags: recomputing file size and checksum, deleting orphaned
 * archive files, removing mapping rows for deleted files, and deleting records of missing images.
 * The constructor opens one connection, and every query uses it through three-part names. run
 * probes each table it needs, adds the tracking columns if absent, then calls the chosen jobs in a
 * fixed order. Each job loads its pending rows (Fixed is NULL) into a list, processes them one at
 * a time, and records each outcome through SetCheckLevel or a direct Fixed update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using MilaRen.DicomWeb.cmpDWTagRW;
using System.Runtime.InteropServices;

namespace ElvaLor.PACS.Tools.Fixup.FixCorruptArchive
{
    /// <summary>
    /// Callers set the option properties and then call run once; all state lives in one open
    /// connection, the flags and the shared tag reader.
    /// </summary>
    class FixSizeAndChecksum
    {
        #region private data

        /// <summary>
        /// When true, file deletes, row deletes and the checksum update are skipped. DoFixChecksum
        /// still writes the FileCheck and OnlineCheck status columns through SetCheckLevel.
        /// </summary>
        private bool mDryRun = false;
        private bool mFixChecksum = false;
        private bool mRemoveDeleted = false;
        private bool mDeleteOrphans = false;
        private bool mDeleteMissing = false;
        private SqlConnection mDB;
        /// <summary>
        /// Messages gated with "&gt; 0" are errors and those gated with "&gt; 1" are per-item
        /// progress, so 0 prints only headers and counts. The default of 2 prints everything.
        /// </summary>
        private int mVerboseLevel = 2;
        private string mDBServerStr = ".";
        private TextWriter mLog = Console.Out;
        /// <summary>
        /// Created afresh at the start of each job that reads tags. GetRelevantDicomTags and
        /// getTagValue dereference it, so it must be set before either runs.
        /// </summary>
        private DWTagRW mMergeTagRW;
        
        /// <summary>
        /// These three names are used both when the columns are created in run and when they are
        /// written in SetCheckLevel, so the two stay in step.
        /// </summary>
        private const string FILECHECK_COLUMN_NAME = "FileCheck";
        private const string ONLINECHECK_COLUMN_NAME = "OnlineCheck";
        private const string FIXED_COLUMN_NAME = "Fixed";
        /// <summary>
        /// The file reader adds exactly ten values and the database query selects ten columns.
        /// DoFixChecksum and GetDBDicomTags reject any list of another length.
        /// </summary>
        private const int NUMBER_OF_TAGS = 10;

        /// <summary>
        /// Native routine taking a path and a byte count. DoFixChecksum treats a return of 0 as
        /// failure and throws.
        /// </summary>
        [DllImport("libcrc.dll", CharSet = CharSet.Unicode)]
        private static extern uint computeCRC(string FileName, uint FileSize);

        #endregion
        #region public interface

        /// <summary>
        /// Opening the connection here means a bad server name fails during construction, before
        /// any option is set.
        /// </summary>
        public FixSizeAndChecksum(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
            mDBServerStr = databaseServer;         
        }

        public bool DryRun
        {
            get { return mDryRun; }
            set { mDryRun = value; }
        }

        public bool FixChecksum
        {
            get { return mFixChecksum; }
            set { mFixChecksum = value; }
        }

        public bool RemoveDeleted
        {
            get { return mRemoveDeleted; }
            set { mRemoveDeleted = value; }
        }

        public bool DeleteOrphans
        {
            get { return mDeleteOrphans; }
            set { mDeleteOrphans = value; }
        }

        public bool DeleteMissing
        {
            get { return mDeleteMissing; }
            set { mDeleteMissing = value; }
        }

        public int VerboseLevel
        {
            get { return mVerboseLevel; }
            set { mVerboseLevel = value; }
        }
        #endregion

        private SqlConnection ConnectDB(string server)
        {
            // Only DicomWebDB is named as the default database; DicomWebArchive and Validation are
            // reached by three-part names on this same connection, so the Windows account must
            // have rights on all three.
            SqlConnection db = new SqlConnection("Server=" + server + ";Database=DicomWebDB;integrated security=SSPI");
            try
            {
                db.Open();
            }
            catch (Exception)
            {
                mLog.WriteLine("Error: Can't connect to database.");
                // Rethrows after logging, so the caller sees the original exception and no
                // half-built object is returned.
                throw;
            }
            return db;
        }

        #region work methods
        public void run()
        {
            // check access to relevant DBs
            using (SqlCommand cmd = new SqlCommand("select count(*) from DicomWebArchive.dbo.JBRaidDir", mDB))
            {
                cmd.CommandType = CommandType.Text;
                try
                {
                    // The count itself is discarded; the query only proves the table is readable
                    // before any job runs.
                    Int32 count = (Int32)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    mLog.WriteLine("Could not access archive database. " + ex.Message);
                    return;
                }
            }

            // These three jobs all read and write Validation.dbo.BadImages, so they share one
            // access probe and one set of column checks.
            if (mRemoveDeleted || mFixChecksum || mDeleteMissing)
            {
                using (SqlCommand cmd = new SqlCommand("select count(*) from Validation.dbo.BadImages", mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        Int32 count = (Int32)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        mLog.WriteLine("Could not access table Validation.dbo.BadImages. " + ex.Message);
                        return;
                    }
                }

                string db = "Validation";
                string table = "BadImages";
                // verifyDBColumn adds a missing column rather than failing. It returns false only
                // if the schema query or ALTER throws, and then nothing runs at all.
                if (!verifyDBColumn(db, table, FILECHECK_COLUMN_NAME, "INT"))
                {
                    return;
                }

                if (!verifyDBColumn(db, table, ONLINECHECK_COLUMN_NAME, "INT"))
                {
                    return;
                }

                if (!verifyDBColumn(db, table, FIXED_COLUMN_NAME, "INT"))
                {
                    return;
                }

            }

            if (mDeleteOrphans)
            {
                // check for Validation.dbo.ArchiveOrphaned
                using (SqlCommand cmd = new SqlCommand("select count(*) from Validation.dbo.ArchiveOrphaned", mDB))
                {
                    // Only the Fixed column is needed here; DoDeleteOrphans writes 0, 1 or 2 into
                    // it.
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        Int32 count = (Int32)cmd.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        mLog.WriteLine("Could not access table Validation.dbo.ArchiveOrphaned. " + ex.Message);
                        return;
                    }
                }

                string db = "Validation";
                string table = "ArchiveOrphaned";
                if (!verifyDBColumn(db, table, FIXED_COLUMN_NAME, "INT"))
                {
                    return;
                }
            }

            // The jobs run in this order: checksum, orphans, deleted, missing. An exception thrown
            // from DoFixChecksum leaves the later jobs unrun.
            if (mFixChecksum)
            {
                DoFixChecksum();
            }

            if (mDeleteOrphans)
            {
                DoDeleteOrphans();
            }

            if (mRemoveDeleted)
            {
                DoRemoveDeleted();
            }

            if (mDeleteMissing)
            {
                DoDeleteMissing();
            }

            mLog.WriteLine("\n--- Done ---");
        }

        /// <summary>
        /// Deletes the archive mapping row for each locator listed as DELETED and records Fixed = 1
        /// on success or 0 on a count mismatch or failed delete.
        /// </summary>
        private void DoRemoveDeleted()
        {
            mLog.WriteLine("\n+++ Remove DB-entries for deleted files. +++");
            mMergeTagRW = new DWTagRW();

            // get JBFileMappingID of known deleted files
            ArrayList ToBeRemoved = new ArrayList();
            // Filtering on Fixed is NULL means rows already marked 0 or 1 are not picked up again
            // on a later run.
            using (SqlCommand cmd = new SqlCommand("select ArchiveLocator from Validation.dbo.BadImages where Status = 'DELETED' and Fixed is NULL;", mDB))
            {
                SqlDataReader rd = null;
                cmd.CommandType = CommandType.Text;
                try
                {
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        ToBeRemoved.Add(ElvaLor.PACS.Tools.FixUp.Commons.SqlDataReaderUtil.GetInt64or32(rd, 0));
                    }
                    rd.Close();
                }
                catch (Exception ex)
                {
                    // A read error is logged but not fatal; locators read before the error stay in
                    // the list and are still processed.
                    mLog.WriteLine("Error accessing DB Validation. " + ex.Message);
                    if ((rd != null) && (!rd.IsClosed))
                        rd.Close();
                }
            }

            // remove deleted from archive DB
            mLog.WriteLine("\nFound " + ToBeRemoved.Count.ToString() + " entries to be removed.");
            if(ToBeRemoved.Count > 0)
                mLog.WriteLine("Start processing...\n");
            // The foreach casts each stored element to long.
            foreach (long locator in ToBeRemoved)
            {
                if (mVerboseLevel > 1)
                    mLog.WriteLine("> Processing " + locator.ToString());

                // database check
                using (SqlCommand cmd = new SqlCommand("select count(*) from DicomWebArchive.dbo.JBFileMappings where FileMappingID = " + locator.ToString() + ";", mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        Int32 count = (Int32)cmd.ExecuteScalar();
                        // Exactly one mapping row must exist. Zero or several rows mark the
                        // locator not fixed (outside dry run) and skip the delete.
                        if (count != 1)
                        {
                            string NumberStr = count == 0 ? " not found in DB." : " entry in DB ambiguous";
                            if (mVerboseLevel > 1)
                                mLog.WriteLine(locator.ToString() + NumberStr);
                            if (!mDryRun)
                                SetCheckLevel(locator, CheckLevel.NotFixed);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (mVerboseLevel > 0)
                            mLog.WriteLine("Could not access Validation database. " + ex.Message);
                        // A query failure leaves Fixed untouched, so the locator stays NULL and is
                        // retried on the next run.
                        continue;
                    }
                }


                if (!mDryRun)
                {
                    using (SqlCommand cmd = new SqlCommand("delete from DicomWebArchive.dbo.JBFileMappings where FileMappingID = " + locator.ToString() + ";", mDB))
                    {
                        cmd.CommandType = CommandType.Text;
                        try
                        {
                            Int32 count = cmd.ExecuteNonQuery();
                            // A delete count other than one, for example a row removed between the
                            // check and the delete, is recorded as not fixed.
                            if (count != 1)
                            {
                                SetCheckLevel(locator, CheckLevel.NotFixed);
                                if (mVerboseLevel > 1)
                                    mLog.WriteLine("DB entry for " + locator.ToString() + " could not be removed from DB.");
                                continue;
                            }
                            // Fixed = 1 is written only after the mapping row is confirmed gone.
                            SetCheckLevel(locator, CheckLevel.Fixed);
                            if (mVerboseLevel > 1)
                                mLog.WriteLine(locator.ToString() + ": entry removed.");
                        }
                        catch (Exception ex)
                        {
                            if (mVerboseLevel > 0)
                                mLog.WriteLine("Could not access Validation database. " + ex.Message);
                            continue;
                        }
                    }
                }
                else
                {
                    if (mVerboseLevel > 1)
                        mLog.WriteLine("Dry-Run: Skip removing DB entry for " + locator.ToString() + ".");
                }
            }// end of processing deleted images
        }

        /// <summary>
        /// Deletes each orphaned file on disk and records the outcome in ArchiveOrphaned.Fixed,
        /// using the path built from the RAID directory and the file name.
        /// </summary>
        private void DoDeleteOrphans()
        {
            mLog.WriteLine("\n+++ Delete orphaned files from archive. +++");

            // get orphaned files
            ArrayList Orphans = new ArrayList();
            // The full path is built in SQL as RaidUNCPath plus a backslash plus FileName. The
            // inner join drops orphans whose RaidDirID has no directory row.
            using (SqlCommand cmd = new SqlCommand("select raid.RaidDirID, orphan.FileName, raid.RaidUNCPath + '\\' + orphan.FileName from Validation.dbo.ArchiveOrphaned orphan inner join DicomWebArchive.dbo.JBRaidDir raid on raid.RaidDirID = orphan.RaidDirID where orphan.Fixed is Null;", mDB))
            {
                SqlDataReader rd = null;
                cmd.CommandType = CommandType.Text;
                try
                {
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        ArchiveOrphaned orphan = new ArchiveOrphaned();
                        // NULL columns become 0 or empty so the filter below can drop such rows
                        // without a cast exception.
                        orphan.RaidDirID = rd.IsDBNull(0) ? 0 : (int)rd[0];
                        orphan.FileName = rd.IsDBNull(1) ? string.Empty : (string)rd[1];
                        orphan.FullPath = rd.IsDBNull(2) ? string.Empty : (string)rd[2];
                        Orphans.Add(orphan);
                    }
                    rd.Close();
                }
                catch (Exception ex)
                {
                    mLog.WriteLine("Error reading file information from DB. " + ex.Message);
                    if ((rd != null) && (!rd.IsClosed))
                        rd.Close();
                }
            }

            // delete orphans
            mLog.WriteLine("\nFound " + Orphans.Count.ToString() + " orphaned files."); 
            if (Orphans.Count > 0)
                mLog.WriteLine("Start processing...\n");
            foreach( Object obj in Orphans)
            {
                ArchiveOrphaned orphan = (ArchiveOrphaned)obj;
                // Rows with a NULL column are skipped: the read above turns it into an empty
                // value.
                if ((orphan.FullPath != string.Empty) && (orphan.FileName != string.Empty) && (orphan.RaidDirID > 0))
                {
                    // This section is for deleting the files from the archive.
                    int result = 0;
                    // result records the outcome: 1 means deleted, 2 means already absent, and 0
                    // means a dry run or a failed delete.
                    try
                    {
                        if (!File.Exists(orphan.FullPath))
                        {
                            if (mVerboseLevel > 1)
                                mLog.WriteLine("File " + orphan.FullPath + " was not found on system. Might have been removed manually.");
                            // A missing file counts as handled (2), so the row is closed rather
                            // than retried.
                            result = 2;
                        }
                        else if (!mDryRun)
                        {
                            // result is set only after File.Delete returns; an exception leaves it
                            // at 0.
                            File.Delete(orphan.FullPath);
                            result = 1;
                            if (mVerboseLevel > 1)
                                mLog.WriteLine(orphan.FullPath + " DELETED from system.");
                        }
                        else
                        {
                            if (mVerboseLevel > 1)
                                mLog.WriteLine("Dry-Run: Skip deleting file " + orphan.FullPath + ".");
                        }
                    }
                    catch( DirectoryNotFoundException )
                    {
                        // DirectoryNotFoundException is caught before the general handler so it
                        // gets its own message; result stays 0.
                        if (mVerboseLevel > 0)
                            mLog.WriteLine("Directory of file " + orphan.FullPath + " was not found. ");
                    }
                    catch (Exception ex)
                    {
                        if (mVerboseLevel > 0)
                            mLog.WriteLine("Error when trying to delete file " + orphan.FullPath + ". " + ex.Message);
                    }

                    // Outside dry run, the row is always updated, even with 0. Any non-NULL Fixed
                    // excludes the row from the next run's query, so failed deletes are not
                    // retried automatically.
                    if (!mDryRun)
                    {
                        // RaidDirID and FileName together select the row. The name goes in as a
                        // parameter, while the id is an integer built into the text.
                        using (SqlCommand cmd = new SqlCommand("update Validation.dbo.ArchiveOrphaned Set Fixed = " + result.ToString() + " where RaidDirID = " + orphan.RaidDirID.ToString() + " and FileName = @FileName;", mDB))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.AddWithValue("@FileName", orphan.FileName);
                            try
                            {
                                int count = cmd.ExecuteNonQuery();
                                // An update count other than one is only logged; the file may
                                // already have been deleted by then.
                                if (count != 1)
                                {
                                    if (mVerboseLevel > 0)
                                        mLog.WriteLine("Could not set Fixed = " + result.ToString() + " correctly.");
                                    continue;
                                }
                                if (mVerboseLevel > 1)
                                    mLog.WriteLine("Set Fixed = " + result.ToString());
                            }
                            catch (Exception ex)
                            {
                                if (mVerboseLevel > 0)
                                    mLog.WriteLine("Could not access Validation database. " + ex.Message);
                                continue;
                            }
                        }
                    }
                }
            } // end of deleting orphaned files
        }

        /// <summary>
        /// Removes every trace of images listed as MISSING: the image records through a stored
        /// procedure, the archive mapping, and the open status row.
        /// </summary>
        private void DoDeleteMissing()
        {
            mLog.WriteLine("\n+++ Delete DB-entries for missing images. +++");
            mMergeTagRW = new DWTagRW();

            // get ArchiveLocator of known missing images
            ArrayList ToBeRemoved = new ArrayList();
            string SQLStr = "select ArchiveLocator from Validation.dbo.BadImages where Status = 'MISSING' and Fixed is NULL;";
            using (SqlCommand cmd = new SqlCommand(SQLStr, mDB))
            {
                SqlDataReader rd = null;
                cmd.CommandType = CommandType.Text;
                try
                {
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        ToBeRemoved.Add(ElvaLor.PACS.Tools.FixUp.Commons.SqlDataReaderUtil.GetInt64or32(rd, 0));
                    }
                    rd.Close();
                }
                catch (Exception ex)
                {
                    mLog.WriteLine("Cannot get mssing images from Validation.dbo.BadImages.\n" + ex.Message);
                    // Unlike the other jobs, a read failure here ends the whole process with exit
                    // code 1.
                    Environment.Exit(1);
                }
            }

            // Delete missing images.
            mLog.WriteLine("\nFound " + ToBeRemoved.Count.ToString() + " images to be deleted.");
            // A dry run stops after reporting the count, because each deletion is a single SQL
            // batch with nothing to simulate.
            if (mDryRun)
                return;
            if (ToBeRemoved.Count > 0)
                mLog.WriteLine("Start deleting...\n");

            // loop over all images
            int Step = 100;
            // Progress is printed every Step images. For 12,345 images Step is 500, so lines
            // appear at 500, 1000 … 12000, and the final line after the loop prints 12345 because
            // 12345 % 500 is 345.
            if (ToBeRemoved.Count > 10000)
                Step = 500;
            int DeletedCount = 0;
            foreach (long locator in ToBeRemoved)
            {
                // Move all entries for deleteable images to Validation dbo and delete the actual image
                SQLStr = "declare @SOPInstanceKey bigint; ";
                // The batch looks up the image key by ArchiveLocator, passes it to
                // del_deleteImage, deletes the mapping row and sets Fixed = 2. The status update
                // therefore comes last in the same batch.
                SQLStr += "select @SOPInstanceKey=SOPInstanceKey from DicomWebDB.dbo.Image where ArchiveLocator=@ID; ";
                SQLStr += "exec del_deleteImage @SOPInstanceKey; ";
                SQLStr += "delete DicomWebArchive.dbo.JBFileMappings where FileMappingID=@ID; ";
                SQLStr += "update Validation.dbo.BadImages set Fixed=2 where ArchiveLocator=@ID;";

                using (SqlCommand cmd = new SqlCommand(SQLStr, mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    // One parameter feeds all three uses of @ID in the batch.
                    cmd.Parameters.AddWithValue("@ID", locator);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception oExcep)
                    {
                        mLog.WriteLine("Failed to delete image with ArchiveLocator " + Convert.ToString(locator) + "\nSQL Statement:\n" + SQLStr + "\n" + oExcep.Message);
                        // The first failed batch ends the process. Earlier locators already carry
                        // Fixed = 2, so a rerun continues with the rest.
                        Environment.Exit(1);
                    }
                }

                // Output progress and increase count
                if (++DeletedCount % Step == 0)
                    mLog.WriteLine("> Deleted " + Convert.ToString(DeletedCount) + " images");
            } // End of loop of deleted images

            // Output progress
            if (DeletedCount % Step != 0)
                mLog.WriteLine("> Deleted " + Convert.ToString(DeletedCount) + " images");
            mLog.WriteLine("> Done deleting missing images.");
        }

        /// <summary>
        /// For each locator flagged WRONG SIZE or CHECKSUM, compares the archive file's tags with
        /// the database and with the online copy. Size and checksum are rewritten only when the
        /// archive file matches the database and the online copy either matches or does not exist.
        /// </summary>
        private void DoFixChecksum()
        {
            mLog.WriteLine("\n+++ Fix checksums and file sizes. +++");
            mMergeTagRW = new DWTagRW();
            
            // get ArchiveLocator of corrupt entry.
            ArrayList CorruptEntry = new ArrayList();
            // Both statuses are handled the same way; a fix rewrites size and checksum together.
            using (SqlCommand cmd = new SqlCommand("select ArchiveLocator from Validation.dbo.BadImages where (Status = 'WRONG SIZE' or Status = 'CHECKSUM') and Fixed is NULL;", mDB))
            {
                SqlDataReader rd = null;
                cmd.CommandType = CommandType.Text;
                try
                {
                    rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        CorruptEntry.Add(ElvaLor.PACS.Tools.FixUp.Commons.SqlDataReaderUtil.GetInt64or32(rd, 0));
                    }
                    rd.Close();
                }
                catch (Exception ex)
                {
                    mLog.WriteLine("Error accessing DB Validation. " + ex.Message);
                    // As in the other readers, locators read before an error are still processed.
                    if ((rd != null) && (!rd.IsClosed))
                        rd.Close();
                }
            }

            // fix checksums
            mLog.WriteLine("\nFound " + CorruptEntry.Count.ToString() + " corrupt entries.");
            if(CorruptEntry.Count > 0)
                mLog.WriteLine("Start processing...\n");
            // Each locator passes through these steps: reset its flags, resolve the archive path,
            // read and compare tags, check the online file, then update or mark it not fixed.
            foreach (long locator in CorruptEntry)
            {
                if (mVerboseLevel > 1)
                    mLog.WriteLine("> Processing " + locator.ToString());
                // this flag is true when the archive file contains described elements
                bool ArchiveFileHasCorrectTags = false;

                // get information of archive file
                ArrayList DCMTagArchive = new ArrayList();

                // reset edited flags
                SetCheckLevel(locator, CheckLevel.Reset);

                // get filename
                string FullPath = null;
                // The archive path is the RAID directory UNC path joined with the mapped file
                // name. Trim below strips padding so File.Exists and the tag reader get a clean
                // path.
                using (SqlCommand cmd = new SqlCommand("select dir.RaidUNCPath + '\\' + files.FileName from DicomWebArchive.dbo.JBRaidDir as dir inner join DicomWebArchive.dbo.JBFileMappings as files on dir.RaidDirID = files.RaidDirID where files.FileMappingID = " + locator.ToString(),mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        FullPath = (string)cmd.ExecuteScalar();
                        // If the locator has no mapping, ExecuteScalar returns null and Trim
                        // throws. The catch then skips just this locator.
                        FullPath = FullPath.Trim();
                    }
                    catch (Exception ex)
                    {
                        if (mVerboseLevel > 0)
                            mLog.WriteLine("Could not access Validation database. " + ex.Message);
                        continue;
                    }
                }

                // Returns null if the file is absent or cannot be opened. A tag that cannot be
                // read is stored as null, so the count can still be ten.
                DCMTagArchive = GetRelevantDicomTags(FullPath);
                if (DCMTagArchive == null || DCMTagArchive.Count != NUMBER_OF_TAGS)
                {
                    // An unreadable archive file fails both checks because there is nothing to
                    // compare the online copy with.
                    SetCheckLevel(locator, CheckLevel.ArchiveFileWithErrors);
                    SetCheckLevel(locator, CheckLevel.OnlineFileWithErrors);
                    if (!mDryRun)
                        SetCheckLevel(locator, CheckLevel.NotFixed);
                    continue;
                }

                // Does the archive file agree with its DB entries?
                if (!AreDicomTagsEqual(DCMTagArchive, GetDBDicomTags(locator)))
                {
                    // On a mismatch the loop continues so OnlineCheck still gets recorded, but
                    // ArchiveFileHasCorrectTags stays false and blocks the update.
                    SetCheckLevel(locator, CheckLevel.ArchiveFileWithErrors);
                }
                else
                {
                    ArchiveFileHasCorrectTags = true;
                    SetCheckLevel(locator, CheckLevel.ArchiveFileNoErrors);
                }

                // retrieve filename of online image
                string Online = GetOnlineFilePath(locator);
                // GetOnlineFilePath returns an empty string when the image row, compression level
                // or volume is missing, or on a query error.
                if (Online.Equals(string.Empty) || !File.Exists(Online))
                {
                    SetCheckLevel(locator, CheckLevel.NoOnlineImage);
                }
                else
                {
                    // check online file
                    if (!AreDicomTagsEqual(DCMTagArchive, GetRelevantDicomTags(Online)))
                    {
                        // An online copy that differs from the archive file stops processing of
                        // this locator, even when the archive file matched the database.
                        SetCheckLevel(locator, CheckLevel.OnlineFileWithErrors);
                        if (mDryRun)
                            continue;
                        SetCheckLevel(locator, CheckLevel.NotFixed);
                        continue;
                    }
                    SetCheckLevel(locator, CheckLevel.OnlineFileNoErrors);
                }

                // fix checksum if archive file contains all elements and the online image passed the check or there is no online image
                if (!mDryRun & ArchiveFileHasCorrectTags)
                {
                    // Reached only outside dry run with matching archive tags; the online check
                    // has passed or no online image was found.
                    FileInfo FInfo = new FileInfo(FullPath);
                    // The length is taken from the file on disk, not from the database, as an
                    // unsigned 32-bit value that goes to both computeCRC and the update.
                    UInt32 FileSize = (UInt32)FInfo.Length;

                    UInt32 CRCComp = computeCRC(FullPath, FileSize);
                    // Zero marks a failed computation. The exception ends this job and, uncaught
                    // in run, also the jobs after it.
                    if (CRCComp == 0)
                    {
                        SetCheckLevel(locator, CheckLevel.NotFixed);
                        throw new ApplicationException("CRC computation in libcrc.dll failed.");
                    }

                    // The size is written in decimal and the checksum as a hex literal; for
                    // example, a CRC of 305419896 becomes Checksum = 0x12345678.
                    using (SqlCommand cmd = new SqlCommand("update DicomWebArchive.dbo.JBFileMappings Set FileSizeInByte = " + FileSize.ToString() + ", Checksum = 0x" + CRCComp.ToString("X") + " where FileMappingID = " + locator.ToString() + ";", mDB))
                    {
                        cmd.CommandType = CommandType.Text;
                        try
                        {
                            int RowCount = cmd.ExecuteNonQuery();
                            if (1 != RowCount)
                            {
                                SetCheckLevel(locator, CheckLevel.NotFixed);
                                if (mVerboseLevel > 0)
                                    mLog.WriteLine("DB entry of locator " + locator.ToString() + " could not be updated by DB.");
                                // return, not continue: a failed update ends the whole job. Later
                                // locators keep Fixed NULL and are picked up by the next run.
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (mVerboseLevel > 0)
                                mLog.WriteLine("Could not access Validation database. " + ex.Message);
                            // As above, a query error ends the job here; this locator was reset
                            // and its check columns written, but Fixed stays NULL.
                            return;
                        }
                    }
                    // Fixed = 1 is written only after the single-row update succeeds.
                    SetCheckLevel(locator, CheckLevel.Fixed);
                }
                else
                {
                    // update DB table: Fixed set to 'no'
                    if (!mDryRun && !ArchiveFileHasCorrectTags)
                        SetCheckLevel(locator, CheckLevel.NotFixed);
                    else if (mDryRun && ArchiveFileHasCorrectTags)
                    {
                        // Reached in dry run when the archive file matched. A dry run with a
                        // mismatched archive file falls through both branches silently.
                        if (mVerboseLevel > 1)
                            mLog.WriteLine(locator.ToString() + " Dry Run: No update of Checksum/Size.");
                    }
                }
            }
        }

        
        #endregion
        #region helper methods

        /// <summary>
        /// Checks if database table contains specified column.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        /// <param name="dbType"></param>
        /// <returns>True if column exist</returns>
        private bool verifyDBColumn(string db, string table, string column, string dbType)
        {
            // verify existence of column 
            using (SqlCommand cmd = new SqlCommand(
                        "IF NOT EXISTS (SELECT * " 
                        + "FROM " + db + ".INFORMATION_SCHEMA.COLUMNS "
                        + "WHERE TABLE_NAME = '" + table + "' "
                        + "AND COLUMN_NAME = '" + column + "') "
                        + "BEGIN "
                            + "ALTER TABLE " + db + ".dbo." + table + " ADD " + column + " " + dbType + "; "
                            + "SELECT 'Column " + column + " added'; "
                        + "END; "
                        + "ELSE BEGIN "
                            + "SELECT 'Column " + column + " exists.'; "
                        + "END;",
                        mDB))
            {
                // The batch adds the column only when INFORMATION_SCHEMA has no row for this table
                // and column name, then selects a message that ExecuteScalar returns.
                cmd.CommandType = CommandType.Text;
                try
                {
                    String ret = (string)cmd.ExecuteScalar();
                    if (mVerboseLevel > 1)
                        mLog.WriteLine(ret);
                }
                catch (Exception ex)
                {
                    if (mVerboseLevel > 1)
                        mLog.WriteLine("Could not access database." + ex.Message);
                    // false only when the batch throws. That includes a missing database or table
                    // and a failed ALTER; run then stops before any job.
                    return false;
                }
            }
            return true;
        }
 
        /// <summary>
        /// Reads the relevant DICOM tags from file.
        /// </summary>
        /// <param name="fileName">Full name of DICOM file.</param>
        /// <returns>List of tag values if successful else null.</returns>
        private ArrayList GetRelevantDicomTags(string fileName)
        {
            // tag list
            ArrayList DCMTagList = null;

            // check filename
            if ((fileName == null) || (!File.Exists(fileName)))
            {
                // A null name comes from DoFixChecksum when no path was found; both cases return
                // null without touching the reader.
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Abort reading DICOM tags. " + (fileName == null ? "No file name specified." : "File " + fileName + " does not exist."));
                return DCMTagList;
            }

            // read dicom tags
            try
            {
                mMergeTagRW.Open(fileName, true);
            }
            catch (NullReferenceException)
            {
                // Both catch blocks close the reader and return null; they differ only in the
                // message logged.
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Error in DICOM reader.");
                mMergeTagRW.Close(false);
                return DCMTagList;
            }
            catch (Exception e)
            {
                if (mVerboseLevel > 0)
                    mLog.WriteLine(e.Message);
                mMergeTagRW.Close(false);
                return DCMTagList;
            }
            // The list is created only after Open succeeds, so a null return always means the file
            // was not opened.
            DCMTagList = new ArrayList();

            // The ten tags are read in the same order as the columns in GetDBDicomTags, because
            // AreDicomTagsEqual compares by index. Index 0 (group 0x0008, element 0x0018) is
            // paired with img.SOPInstanceUID, the first selected column.
            int group = 0x0008;
            int element = 0x0018;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x0050;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x1030;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x0090;
            DCMTagList.Add(getTagValue(group, element));

            group = 0x0010;
            element = 0x0010;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x0020;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x0030;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x0040;
            DCMTagList.Add(getTagValue(group, element));

            group = 0x0020;
            element = 0x000D;
            DCMTagList.Add(getTagValue(group, element));

            element = 0x000E;
            DCMTagList.Add(getTagValue(group, element));

            // The reader is closed before returning so the next file can be opened on the same
            // shared instance.
            mMergeTagRW.Close(false);
            return DCMTagList;
        }

        /// <summary>
        /// Gets the relevant DICOM tags from DB.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns>List of tag values if successful else null.</returns>
        private ArrayList GetDBDicomTags(long locator)
        {
            // Stays null when there is no image row, the column count differs, or the query
            // throws.
            ArrayList result = null;
            SqlDataReader rd = null;

            try
            {
                // CONVERT style 112 turns the birth date into yyyymmdd text so it can be compared
                // as a string with the file's value. The inner joins require matching patient,
                // study and series rows.
                using (SqlCommand cmd = new SqlCommand("select img.SOPInstanceUID, study.AccessionNumber, study.StudyDescription, study.ReferringPhysiciansName, patient.PatientName, patient.PatientId, CONVERT (varchar, patient.PatientBirthDate, 112), patient.PatientSex, study.StudyInstanceUID, series.SeriesInstanceUID from DicomWebDB.dbo.image img  inner join DicomWebDB.dbo.patient patient on img.PatientKey = patient.PatientKey  inner join DicomWebDB.dbo.study study on img.StudyKey = study.StudyKey inner join DicomWebDB.dbo.series on img.SeriesKey = series.SeriesKey where img.ArchiveLocator = " + locator.ToString() + ";",mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    rd = cmd.ExecuteReader();
                    // Only the first row is used if several images share the locator.
                    if (!rd.Read())
                    {
                        rd.Close();
                        return result;
                    }
                    if (NUMBER_OF_TAGS != rd.FieldCount)
                    {
                        rd.Close();
                        return result;
                    }

                    result = new ArrayList();
                    for(int i = 0; i < NUMBER_OF_TAGS; i++)
                    {
                        // DBNull becomes an empty string. A column that is not a string makes the
                        // cast throw, and the catch then returns null.
                        result.Add(rd[i].Equals(DBNull.Value) ? "" : (string)rd[i]);
                    }
                    rd.Close();
                }
            }
            catch (Exception ex)
            {
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Error reading tags for locator " + locator.ToString() + ".\r\n" + ex.Message);
                if ((rd != null) && (!rd.IsClosed))
                    rd.Close();
            }
            return result;
        }

        /// <summary>
        /// Compares the arrays of DICOM tags.
        /// </summary>
        /// <param name="DcmTags1">The first array. Normally tags from archive file.</param>
        /// <param name="DcmTags2">The second array. Normally tags from DB.</param>
        /// <returns>True if the tags are equal.</returns>
        private bool AreDicomTagsEqual(ArrayList DcmTags1, ArrayList DcmTags2)
        {
            // flag result
            bool EqualFlag = true;

            // check content
            if ((DcmTags1 == null) || (DcmTags2 == null))
                return false;
            // A null list or one of a different length counts as unequal; a null from either
            // reader lands here.
            if (DcmTags1.Count != DcmTags2.Count)
                return false;
            
            // compare tags
            for (int i = 0; i < DcmTags1.Count; i++)
            {
                // A tag that could not be read from the file is null, so the lists count as
                // unequal without logging which tag was missing.
                if (DcmTags1[i] == null || DcmTags2[i] == null)
                    return false;

                // The loop does not stop at the first mismatch, so every differing index is logged
                // before false is returned.
                if (!StringIsEqual((string)DcmTags1[i], (string)DcmTags2[i]))
                {
                    EqualFlag = false;
                    if (mVerboseLevel > 1)
                        mLog.WriteLine("Tag No. " + i.ToString() + " not equal: '" + DcmTags1[i] + "' vs. '" + DcmTags2[i] + "'.");
                }
            }

            return EqualFlag;
        }

        /// <summary>
        /// Gets the filename of the online compressed image.
        /// </summary>
        /// <param name="locator">The archive id.</param>
        /// <returns>Full path of compressed image or empty string on failure.</returns>
        private string GetOnlineFilePath(long locator)
        {
            // Empty means no usable online file; DoFixChecksum treats it as NoOnlineImage.
            string OnlFilePath = string.Empty;

            // read values from table
            SqlDataReader rd = null;
            try
            {
                // The left join lets an image without a compression level still return a row; that
                // NULL level is handled below. The path has three parts: \\host\share, then the
                // level folder, then FilePath\FileName_Suffix.
                using (SqlCommand cmd = new SqlCommand("select lev.compressionlevel, '\\\\' + vol.hostname + '\\' + vol.sharename, img.FilePath + '\\' + img.FileName + '_' + img.Suffix from DicomWebDB.dbo.image img left outer join DicomWebDB.dbo.imagecompressionlevel lev on img.sopinstancekey = lev.sopinstancekey inner join DicomWebDB.dbo.StorageVolumes vol on vol.volumeid = img.volumeid where ArchiveLocator = " + locator.ToString() + ";",mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    rd = cmd.ExecuteReader();
                    if (!rd.Read())
                    {
                        rd.Close();
                        return OnlFilePath;
                    }
                    // A NULL level gives an empty result, so the online check is skipped for this
                    // image.
                    if (rd[0].Equals(DBNull.Value))
                    {
                        rd.Close();
                        return OnlFilePath;
                    }
                
                    // have all values been retrieved?
                    int level = (int)rd[0]; 
                    // The casts assume int and string columns; any other type throws and the catch
                    // returns whatever path was set so far.
                    string UncPath = (string)rd[1];
                    OnlFilePath = (string)rd[2];
                    string subDir = null;
                    // Example: level 1, host srv, share img, FilePath a\b, FileName x and Suffix j
                    // give \\srv\img\Level1\a\b\x_j.
                    switch (level)
                    {
                        case -1:
                            subDir = "\\Preview\\";
                            break;
                        case 0:
                            subDir = "\\Level0\\";
                            break;
                        case 1:
                            subDir = "\\Level1\\";
                            break;
                        case 2:
                            subDir = "\\Level2\\";
                            break;
                    }
                    rd.Close();
                    // An unmapped level returns only the relative FilePath\FileName_Suffix part,
                    // with no share or level folder.
                    if (subDir == null)
                        return OnlFilePath;

                    // assemble full path of online image
                    OnlFilePath = UncPath + subDir + OnlFilePath;
                }
            }
            catch (Exception ex)
            {
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Error assembling filepath of online file for locator " + locator.ToString() + ".\r\n" + ex.Message);
                if ((rd != null) && (!rd.IsClosed))
                    rd.Close();
            }

            return OnlFilePath;
        }

        /// <summary>
        /// Sets the edited (check) level of db row specified by locator.
        /// </summary>
        /// <param name="locator">The database index.</param>
        /// <param name="level">The check level.</param>
        private void SetCheckLevel(long locator, CheckLevel level)
        {
            // set corresponding flag to level
            string FlagName = string.Empty;
            // -1 marks the reset case, which writes NULLs; the log line below is printed only for
            // a real value.
            int flagVal = -1;
            // {0} and {1} receive a column name and its value. The reset case replaces the
            // template with one that has three placeholders.
            string SQLStr = "update Validation.dbo.BadImages Set {0} = {1} where ArchiveLocator = " + locator.ToString() + ";";

            // reset all flags
            if (level == CheckLevel.Reset)
            {
                // All three columns are cleared in one statement so earlier results on the row
                // cannot mix with this pass.
                SQLStr = "update Validation.dbo.BadImages Set {0} = Null, {1} = Null, {2} = Null where ArchiveLocator = " + locator.ToString() + ";";
                SQLStr = string.Format(SQLStr, FILECHECK_COLUMN_NAME, ONLINECHECK_COLUMN_NAME, FIXED_COLUMN_NAME);
            }
            else
            {
                // file on archive with errors
                // file on archive no errors
                // file online with errors
                // file online no errors
                // file online missing
                // not fixed
                // fixed
                switch (level)
                {
                    case CheckLevel.ArchiveFileWithErrors:
                        FlagName = FILECHECK_COLUMN_NAME;
                        flagVal = 0;
                        break;
                    case CheckLevel.ArchiveFileNoErrors:
                        FlagName = FILECHECK_COLUMN_NAME;
                        flagVal = 1;
                        break;
                    case CheckLevel.OnlineFileWithErrors:
                        FlagName = ONLINECHECK_COLUMN_NAME;
                        flagVal = 0;
                        break;
                    case CheckLevel.OnlineFileNoErrors:
                        FlagName = ONLINECHECK_COLUMN_NAME;
                        flagVal = 1;
                        break;
                    case CheckLevel.NoOnlineImage:
                        FlagName = ONLINECHECK_COLUMN_NAME;
                        flagVal = 2;
                        break;
                    case CheckLevel.NotFixed:
                        FlagName = FIXED_COLUMN_NAME;
                        flagVal = 0;
                        break;
                    case CheckLevel.Fixed:
                        FlagName = FIXED_COLUMN_NAME;
                        flagVal = 1;
                        break;

                }
                // Example: OnlineFileNoErrors for locator 42 gives "update
                // Validation.dbo.BadImages Set OnlineCheck = 1 where ArchiveLocator = 42;". Values
                // used: FileCheck and OnlineCheck 0 or 1, OnlineCheck 2 for no online image, Fixed
                // 0 or 1.
                SQLStr = string.Format(SQLStr, FlagName, flagVal);
            }

            // update flags
            try
            {
                using (SqlCommand cmd = new SqlCommand(SQLStr,mDB))
                {
                    cmd.CommandType = CommandType.Text;
                    int RowCount = cmd.ExecuteNonQuery();

                    // Zero rows means no BadImages row for the locator. Several rows are all
                    // updated but logged as a failure, because exactly one is expected.
                    if (1 != RowCount)
                    {
                        if (mVerboseLevel > 0)
                            mLog.WriteLine("DB entry of locator " + locator.ToString() + " could not be updated by DB.");
                        return;
                    }
                    if (flagVal >= 0 && mVerboseLevel > 1)
                        mLog.WriteLine(locator.ToString() + ": Set " + FlagName + " to " + flagVal.ToString()); 
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers continue as if the flag had been
                // written.
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Update of Edit-Status for Locator " + locator.ToString() + " failed.\r\n" + ex.Message);
            }
            return;
        }

        /// <summary>
        /// Gets the DICOM tag value from merge reader.
        /// </summary>
        /// <param name="group">The DICOM group number.</param>
        /// <param name="element">The DICOM element number.</param>
        /// <returns>Value of specified tag.</returns>
        private string getTagValue(int group, int element)
        {
            // tag group number 
            // tag element number 
            // tag info rc 
            int vr, numValues;
            // first tag value
            string val = null;
            try
            {
                // If GetTagInfo reports the tag absent, val stays null and the tag lists later
                // compare unequal.
                if (mMergeTagRW.GetTagInfo(group, element, out vr, out numValues))
                {
                    bool found = false;
                    val = mMergeTagRW.GetFirstTagValue(group, element, out found);
                }
                else
                {
                    if (mVerboseLevel > 0)
                        mLog.WriteLine("Could not read value of " + group.ToString("X") + "-" + element.ToString("X"));
                }
            }
            catch (Exception ex)
            {
                if (mVerboseLevel > 0)
                    mLog.WriteLine("Could not read value of " + group.ToString("X4") + "-" + element.ToString("X4") + "\n" + ex.Message);
            }

            // null for a missing tag or a read error; an empty string only if the reader itself
            // returns one.
            return val;
        }

        /// <summary>
        /// Gets the next char in str.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="idx">[inout] The index.</param>
        /// <returns>Next compareable character in str</returns>
        protected char nextChar(string str, ref int idx)
        {
            // NUL is the end marker that StringIsEqual waits for; reading past the end returns it
            // instead of throwing.
            if (idx >= str.Length)
                return (char)0;

            // handle delimiters
            if ((str[idx] == '.') || (str[idx] == '^') || (str[idx] == ' '))
            {
                // A run of delimiters collapses into one space. idx is left on the last delimiter
                // so the caller's increment moves to the next real character.
                while (true)
                {
                    // A delimiter run at the end returns the end marker, so trailing dots, carets
                    // and spaces are ignored.
                    if (idx == (str.Length-1))
                        return (char)0;
                    if ((str[idx + 1] == '.') || (str[idx + 1] == '^') || (str[idx + 1] == ' '))
                        idx++;
                    else
                        break;
                }
                // Any of the three delimiters matches any other: "DOE^JOHN" equals "Doe John", and
                // "DOE^^JOHN." equals "doe john".
                return ' ';
            }
            else
                return char.ToUpper(str[idx]);
        }

        /// <summary>
        /// Compares two strings for charaters and delimiters.
        /// </summary>
        /// <param name="str1">The first.</param>
        /// <param name="str2">The second.</param>
        /// <returns>True if the strings have same 'characters'</returns>
        private bool StringIsEqual(string str1, string str2)
        {
            // 0-delimited strings
            int idx1 = 0;
            // Neither string may be null; AreDicomTagsEqual screens out nulls before calling this.
            int idx2 = 0;

            // Each pass reads one normalized character from each string; the loop ends only
            // through one of the two returns.
            while (true)
            {
                char c1 = nextChar(str1, ref idx1);
                char c2 = nextChar(str2, ref idx2);
                // Equal only when both strings reach their end marker on the same pass; if one
                // ends first, the next check fails.
                if (c1 == (char)0 && c2 == (char)0)
                    return true;
                if (c1 != c2)
                    return false;
                // Both indexes advance by one after each match; after a delimiter run they step
                // past its last delimiter.
                idx1++;
                idx2++;
            }
        }
        #endregion
    }
}
