/*
 * Tests the Consistency tool, which finds and repairs broken meetings, tags, tag assignments,
 * offline tags and user shares in DicomWebDB. Fill seeds one database with valid rows plus exactly
 * one case of each of 18 kinds, and Kinds holds the message expected for each. The tests run the
 * analyze, auto-delete, auto-preserve and interactive modes, then count the rows left on server
 * "a", and several of them re-run --analyze to see which findings remain.
 */
using System;
using Xunit;

namespace ElvaLor.PACS.Tools.Tests
{
    /// <summary>Meetings-and-labels consistency: every mode on stand-in DicomWebDB databases.</summary>
    public class ConsistencyTests : IDisposable
    {
        readonly ToolRunner t = new ToolRunner();
        public void Dispose() => t.Dispose();

        /// <summary>
        /// D is the Timestamp and CreationDate used for every row. C is the meeting StartDate.
        /// </summary>
        const string D = "'2024-03-04 08:00'", C = "'20240305 09:00:00'";

        /// <summary>Valid rows plus one of each of the 18 single-site kinds of inconsistency.</summary>
        void Fill(string server)
        {
            // Keys follow insertion order. Users are 1 admin and 2 doc, department 1 is Radiology,
            // meetings are keys 1 to 6 and tags are keys 1 to 7. Key 99 and key 999 never exist,
            // so they serve as the orphan references.
            t.ExecOn(server, "DicomWebDB", $@"
insert into UserEntries (Login) values ('admin'), ('doc');
insert into Department (Department) values ('Radiology');
insert into Study (StudyInstanceUID) values ('1.2.1');
insert into Meeting (BaseTagName, BaseTagUserID, StartDate, Duration, Recurrence, RecurrenceEndDate, Color, MeetingGUID, Timestamp) values
 ('Board', 1, {C}, 60, null, null, 1, '00000000-0000-0000-0000-0000000000a1', {D}),
 ('Lost meeting', 99, {C}, 60, null, null, 1, '00000000-0000-0000-0000-0000000000a2', {D}),
 ('X', 1, {C}, 30, null, null, 2, '00000000-0000-0000-0000-0000000000a3', {D}),
 ('Y', 1, {C}, 45, null, null, 3, '00000000-0000-0000-0000-0000000000a3', {D}),
 ('Weekly', 2, {C}, 60, 'W', null, 4, '00000000-0000-0000-0000-0000000000a5', {D}),
 ('Weekly', 2, {C}, 60, 'W', null, 4, '00000000-0000-0000-0000-0000000000a6', {D});
insert into Tag (TagName, UserID, MeetingKey, TagGUID, Timestamp) values
 ('Good', 1, null, '00000000-0000-0000-0000-0000000000b1', {D}),
 ('Lost', 99, null, '00000000-0000-0000-0000-0000000000b2', {D}),
 ('A', 1, null, '00000000-0000-0000-0000-0000000000b3', {D}),
 ('B', 1, null, '00000000-0000-0000-0000-0000000000b3', {D}),
 ('Same', 2, null, '00000000-0000-0000-0000-0000000000b5', {D}),
 ('Same', 2, null, '00000000-0000-0000-0000-0000000000b6', {D}),
 ('Orph', 1, 999, '00000000-0000-0000-0000-0000000000b7', {D});
insert into TagAssignment (StudyKey, TagKey, Creator, CreationDate) values
 (1, 1, 1, {D}), (99, 1, 1, {D}), (1, 999, 1, {D}), (1, 5, 99, {D}), (1, 6, 1, {D}), (1, 6, 1, {D});
insert into TagOffline (StudyInstanceUID, TagKey, Creator, CreationDate) values
 ('1.2.1', 1, 1, {D}), ('1.2.1', 999, 1, {D}), ('1.2.1', 5, 99, {D}), ('1.2.1', 6, 1, {D}), ('1.2.1', 6, 1, {D});
insert into UserShare (KeyType, [Key], Type, ID) values
 ('T', 1, 'U', 2), ('T', 1, 'U', 99), ('T', 1, 'D', 99), ('T', 999, 'U', 1), ('M', 999, 'U', 1);");
        }

        /// <summary>
        /// The table argument is appended after "from", so a caller can add a where clause, as in
        /// Rows("Tag where TagName = 'Lost'").
        /// </summary>
        int Rows(string table) => Convert.ToInt32(t.ScalarOn("a", "DicomWebDB", "select count(*) from " + table));

        /// <summary>
        /// The 18 messages are 4 for tags, 3 for meetings, 4 for tag assignments, 3 for offline
        /// tags and 4 for user shares, one for each broken row that Fill seeds. Keys in them come
        /// from Fill's insertion order; for example, Orph is tag 7.
        /// </summary>
        static readonly string[] Kinds =
        {
            "Tag with name Lost and TagKey 2 is orphaned.",
            "Tag with Guid 00000000-0000-0000-0000-0000000000b3 is 2 times in the database.",
            "Private Tag with name Same is 2 times in the database.",
            "Tag with name Orph and TagKey 7 refers a missing meeting.",
            "Meeting with name Lost meeting and MeetingKey 2 is orphaned.",
            "Meeting with Guid 00000000-0000-0000-0000-0000000000a3 is 2 times in the database.",
            "Private Meeting with name Weekly is 2 times in the database.",
            "Tag Assignment between tag with key 1 and study with key 99 refers to a non existing study.",
            "Tag Assignment between tag with key 999 and study with key 1 refers to a non existing tag.",
            "Creator of Tag Assignment between tag with key 5 and study with key 1 does not exist.",
            "Tag Assignment between tag with key 6 and study with key 1 is 2 times in the database.",
            "Tag Offline between tag with key 999 and study UID 1.2.1 refers to a non existing tag.",
            "Creator of Tag Offline between tag with key 5 and study 1.2.1 does not exist.",
            "Tag Offline between tag with key 6 and study 1.2.1 is 2 times in the database.",
            "The UserShare between tag with key 1 and user id 99 refers a non existing user.",
            "The UserShare between tag with key 1 and department id 99 refers a non existing department.",
            "The UserShare between tag with key 999 and user id 1 refers a non tag.",
            "The UserShare between meeting with key 999 and user id 1 refers a non existing meeting.",
        };

        [Fact]
        public void AnalyzeNamesEveryKindAndChangesNothing()
        {
            Fill("a");
            // Server b holds tag Good for user 1 under a different GUID than on server a. This
            // produces the one cross-site finding.
            t.ExecOn("b", "DicomWebDB", "insert into UserEntries (Login) values ('admin'); insert into Tag (TagName, UserID, TagGUID, Timestamp) values ('Good', 1, '00000000-0000-0000-0000-0000000000c1', " + D + ")");

            // Two databases are named. The second uses the login:password@server form.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--db", "sa:pw@b", "--analyze");

            Assert.Contains("Found 18 inconsistencies", output);
            foreach (var kind in Kinds) Assert.Contains(kind, output);
            Assert.Contains("Found 1 cross site inconsistencies", output);
            Assert.Contains("There are 2 tags with inconsistent GUIDS.", output);
            // After --analyze, the counts equal what Fill inserted (7 tags, 6 assignments, 5
            // shares), so analysis deletes nothing.
            Assert.Equal(7, Rows("Tag"));
            Assert.Equal(6, Rows("TagAssignment"));
            Assert.Equal(5, Rows("UserShare"));
            // A run without a mode flag reports the same 18 findings.
            Assert.Contains("Found 18 inconsistencies", t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a"));
        }

        [Fact]
        public void AutoDeleteRemovesTheInconsistentRows()
        {
            Fill("a");

            t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--auto-delete");

            // Of the six assignments, only the valid (study 1, tag 1) row is left. The duplicate
            // pair on tag 6 is removed entirely.
            Assert.Equal(1, Rows("TagAssignment where StudyKey = 1 and TagKey = 1"));
            Assert.Equal(0, Rows("Tag where UserID = 99 or MeetingKey = 999"));
            // Only the valid share of tag 1 with user 2 survives.
            Assert.Equal(1, Rows("UserShare"));
            Assert.Contains("Found 0 inconsistencies", t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--analyze"));
        }

        [Fact]
        public void AutoPreserveReassignsOrphansAndMergesDuplicates()
        {
            Fill("a");

            // Orphaned rows are given to login doc (user 2), and the share with the missing
            // department is given to Radiology (department 1).
            t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--auto-preserve", "doc", "Radiology");

            // The orphaned tag keeps its name but now belongs to user 2.
            Assert.Equal(1, Rows("Tag where TagName = 'Lost' and UserID = 2"));
            // The two private "Same" tags and the two "Weekly" meetings are each merged into one
            // row.
            Assert.Equal(1, Rows("Tag where TagName = 'Same'"));
            Assert.Equal(1, Rows("Meeting where BaseTagName = 'Weekly'"));
            Assert.Equal(1, Rows("UserShare where Type = 'D' and ID = 1"));
            // Assignments and offline tags whose creator was the missing user 99 now name user 2.
            Assert.Equal(1, Rows("TagAssignment where Creator = 2 and TagKey = 5"));
            Assert.Equal(1, Rows("TagOffline where Creator = 2 and TagKey = 5"));
            string after = t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--analyze");
            // what is left has no Preserve solution (missing studies and tags, duplicate assignments)
            Assert.DoesNotContain("orphaned", after);
            Assert.DoesNotContain("Tag with", after);
            Assert.DoesNotContain("Meeting with", after);
            Assert.DoesNotContain("does not exist", after);
            Assert.DoesNotContain("non existing user", after);
        }

        [Fact]
        public void AutoPreserveSkipsAServerWithoutTheLogin()
        {
            Fill("a");

            // The login "nobody" matches no row in UserEntries.
            string output = t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--db", "a", "--auto-preserve", "nobody", "Radiology");

            Assert.Contains("Performing auto preserve on: a", output);
            Assert.Contains("UNKNOWN user name!", output);
            // All 7 tags remain, so the server was skipped without changes.
            Assert.Equal(7, Rows("Tag"));
        }

        [Fact]
        public void InteractiveAppliesTheChosenSolutionSkipsAndCancels()
        {
            Fill("a");

            // first finding (orphaned tag Lost): solution 1 deletes it; the next one is skipped, then cancel
            string output = t.RunWithInput("ElvaLor.PACS.Tools.FixUp.Consistency", "1\ns\nc\n", "--db", "a", "--interactive");

            // The answers "s" and "c" print these two messages in turn.
            Assert.Contains("Skipping...", output);
            Assert.Contains("Cancelling...", output);
            Assert.Equal(0, Rows("Tag where TagName = 'Lost'"));
            // One of the seven tags is gone. This confirms that only the first finding was
            // applied.
            Assert.Equal(6, Rows("Tag"));
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            // --help prints the usage, which lists the two arguments of --auto-preserve.
            Assert.Contains("--auto-preserve <login> <department>", t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--help"));
            // Giving --auto-preserve with only a login is rejected.
            Assert.Contains("Missing user login and department", t.Run("ElvaLor.PACS.Tools.FixUp.Consistency", "--auto-preserve", "doc"));
        }
    }
}
