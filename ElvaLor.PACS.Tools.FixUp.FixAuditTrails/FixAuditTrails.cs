/*
 * Repairs stored audit events whose parsed field count no longer matches their event description.
 * run loads every description, attaches per-ID fixup delegates, rewrites version 0 as 1 and may
 * add an index on Event.ID. Then, for each event ID, it counts mismatches in SQL, walks the Event
 * table month by month applying the fixup, and counts again. Fixups edit an event's field list,
 * re-serialise it with quoteContent and persist it through updateDB or removeFromDB. Both of those
 * raise mChangeCount even in DryRun, so a check run reports what would change. All commands share
 * the connection opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    /// <summary>
    /// Holds the connection, the description and fixup tables, the date range and the change
    /// counter used by every step of run. The steps depend on that order; for example, addFixupCode
    /// only accepts IDs that getEventDescriptions has already entered.
    /// </summary>
    class FixAuditTrails
    {
        // Content parsing
        public List<string> parseContent(string content)
        {
            // Splits on single spaces. A field that starts with a double quote runs to the next
            // quote not preceded by a backslash, and \" inside it is turned back into ". Example:
            // a "b c" "" gives [a, b c, ""].
            List<string> result = new List<string>();
            int startIndex = 0;
            int endIndex = 0;
            while (startIndex < content.Length)
            {
                if (content[startIndex] == '\"')
                {
                    endIndex = startIndex;
                    do
                    {
                        endIndex = content.IndexOf('\"', endIndex + 1);
                        if (endIndex == -1)
                        {
                            // An unterminated quote takes the rest of the string as the final
                            // field, and startIndex is moved to the end.
                            result.Add(content.Substring(startIndex + 1).Replace("\\\"", "\""));
                            startIndex = content.Length;
                            break;
                        }
                    }
                    while (content[endIndex - 1] == '\\');
                    // After the unterminated case startIndex is already at the end, so continue
                    // simply ends the loop.
                    if (endIndex == -1)
                        continue;
                    result.Add(content.Substring(startIndex + 1, endIndex - startIndex - 1).Replace("\\\"", "\""));
                    // Moves past the closing quote and the single separator expected after it.
                    startIndex += endIndex - startIndex + 2;
                }
                else
                {
                    endIndex = content.IndexOf(' ', startIndex);
                    if (endIndex == -1)
                    {
                        result.Add(content.Substring(startIndex));
                        startIndex = content.Length;
                    }
                    else
                    {
                        // Consecutive spaces give a zero-length slice, which is skipped rather
                        // than added as an empty field; only "" produces an empty field.
                        if (endIndex - startIndex > 0)
                            result.Add(content.Substring(startIndex, endIndex - startIndex));
                        startIndex += (endIndex - startIndex) + 1;
                    }
                }
            }
            return result;
        }

        public string escapeString(string inString)
        {
            // Null or empty becomes "" so that parseContent reads it back as an empty field
            // instead of dropping it. Text with no space and no quote is written bare.
            if (string.IsNullOrEmpty(inString))
                return "\"\"";
            if (!inString.Contains(" ") && !inString.Contains("\""))
                return inString;

            string outString = "\"";
            char lastChar = ' ';
            for (int i = 0; i < inString.Length; i++)
            {
                char c = inString[i];
                // Adds a backslash only before quotes that lack one, so an existing \" stays as it
                // is. Example: say "hi" becomes "say \"hi\"".
                if (c == '\"' && lastChar != '\\')
                    outString += "\\\"";
                else
                    outString += c;
                lastChar = c;
            }
            outString += "\"";
            return outString;
        }

        public string quoteContent(List<string> fields)
        {
            // The inverse of parseContent: fields are escaped and joined with single spaces. For
            // fields without backslashes, a round trip gives back the same list. Example: [a, "",
            // b c] becomes a "" "b c".
            if (fields.Count == 0)
                return "";

            List<string> escapedContent = new List<string>();
            foreach (string s in fields)
                escapedContent.Add(escapeString(s));

            string result = escapedContent[0];
            for (int i = 1; i < escapedContent.Count; i++)
            {
                result += ' ';
                result += escapedContent[i];
            }
            return result;
        }

        public static int toRepetition(string s)
        {
            // Any string Convert.ToInt32 rejects, whether non-numeric or outside int range, yields
            // 0; a null string also gives 0.
            int n = 0;
            try { n = Convert.ToInt32(s); }
            catch (Exception) { n = 0; }
            return n;
        }

        //
        // Fixup codes
        //
        public delegate void FixupCode(Event e, EventDescription d);

        /// <summary>
        /// A repeated ID replaces the earlier delegate. An ID not yet entered by
        /// getEventDescriptions is only logged, and its fixup is never run.
        /// </summary>
        public void addFixupCode(int eventID, FixupCode fixup)
        {
            if (mEventFixup.ContainsKey(eventID))
                mEventFixup[eventID] = fixup;
            else
                WriteLine(String.Format("Unexpected event ID {0}. fixup code will be not used", eventID));
        }

        public bool addMissingAccessionBeforeMode(ref Event e, EventDescription d)
        {
            // Checks the field just before "Mode" in the description. If the event holds "0" or
            // "2" there, and the character right after the first double space in the raw string
            // equals that value's first character, then an empty value written as two spaces was
            // dropped by parseContent. In that case an empty field is inserted before the value.
            bool changed = false;
            int modeIndex = d.getFieldIndex("Mode");
            // Greater than 0 also excludes -1, which comes back when the description has no Mode
            // field.
            if (modeIndex > 0)
            {
                int accIndex = modeIndex - 1;
                int sepIndex = e.mString.IndexOf("  ");
                if (e.mContent.Count > accIndex)
                {
                    if (e.mContent[accIndex] == "0" || e.mContent[accIndex] == "2")
                    {
                        if (sepIndex >= 0 && sepIndex < e.mString.Length - 3 && e.mContent[accIndex][0] == e.mString[sepIndex + 2])
                        {
                            e.mContent.Insert(accIndex, "");
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }

        public bool addMissingOriginalTagValue(ref Event e, EventDescription d)
        {
            // Searches the raw string for a space, a tag of four hex digits, a dash and four hex
            // digits, then two spaces. The double space marks a tag whose empty value parseContent
            // dropped. If the description calls that position a Tag field and it is not the last
            // field, an empty value is inserted after it. IndexOf finds the first field equal to
            // the tag, so a repeated tag is checked at its first position.
            bool changed = false;
            Regex rx = new Regex("( )[0-9a-fA-F]{4}(-)[0-9a-fA-F]{4}[ ]{2}");
            int ix = 0;
            while (true)
            {
                Match match = rx.Match(e.mString, ix);
                if (!match.Success)
                    break;
                ix = match.Index;
                // Skips the leading space of the match to take the nine-character tag.
                string tag = e.mString.Substring(ix + 1, 9);
                int valueIndex = e.mContent.IndexOf(tag);
                if (d.isField("Tag", valueIndex))
                {
                    if (valueIndex < e.mContent.Count - 1)
                    {
                        e.mContent.Insert(valueIndex + 1, "");
                        changed = true;
                    }
                }
                // Advances eleven characters, to the last of the two trailing spaces, so that
                // space can begin the next match. Example: " 0008-0020  0008-0030  " finds both
                // tags; advancing twelve would miss the second.
                ix += 11;
            }
            return changed;
        }

        public bool removeStudyTimeTagFromEnd(ref Event e, EventDescription d)
        {
            int valueIndex = e.getValueIndex("0008-0030");   // contentname is DICOM Tag and not content
            if (d.isField("Tag", valueIndex))
            {
                // The tag is dropped when it is the last field or is directly followed by
                // 0008-0040, meaning it carries no value of its own. Testing the last-position
                // case first keeps valueIndex + 1 in range.
                if (valueIndex == e.mContent.Count - 1 || e.mContent[valueIndex + 1] == "0008-0040")
                {
                    e.mContent.RemoveAt(valueIndex);
                    return true;
                }
            }
            return false;
        }

        // Special fixing code for QC.Datalogging.Worklist.DBQuery and QC.Datalogging.Worklist.DBSearch
        public bool fixLastQAField(ref Event e, EventDescription d)
        {
            // lastItemIndex is the described field count. The merged layout is recognised for
            // version 1 events with exactly two fields fewer, so the merged text sits at
            // lastItemIndex - 3, the event's last field.
            int lastItemIndex = d.mContent.Count;

            if (e.mVersion == 1 && e.mContent.Count == lastItemIndex - 2)
            {
                // content is merged into last field
                // restructure
                List<string> lastFields = new List<string>();

                string lastItem = e.mContent[lastItemIndex - 3];
                // The first ':' separates the leading content name from the "attribute -> value"
                // pairs that follow.
                int valueIndex = lastItem.IndexOf(':');
                if (valueIndex > 0)
                {
                    lastFields.Add(lastItem.Substring(0, valueIndex).Trim());   // ContentName
                    lastItem = lastItem.Remove(0, valueIndex + 1);
                    // Parse to collect attributes and values
                    for (; ; )
                    {
                        // Example: "Query: Key -> abc Patient Name: Key -> Doe" yields [Query,
                        // Key, abc, Patient Name, Key, Doe]. Each step takes an attribute before "
                        // -> ", then splits the text before the next ':' into a value and the next
                        // content name.
                        valueIndex = lastItem.IndexOf(" -> ");
                        // Returns before anything in the event is modified, so a failed parse
                        // leaves the event untouched.
                        if (valueIndex < 0)
                            return false;

                        lastFields.Add(lastItem.Substring(0, valueIndex).Trim());
                        lastItem = lastItem.Remove(0, valueIndex + 4);
                        // search next " -> "
                        valueIndex = lastItem.IndexOf(':');
                        if (valueIndex < 0)
                        {
                            // last field
                            string value = lastItem.Trim();
                            lastFields.Add(value);
                            break;
                        }
                        else
                        {
                            // next or last field
                            string nextItem = lastItem.Substring(0, valueIndex).Trim();
                            // spaces is the number of trailing words that belong to the next
                            // content name, with 1 for unlisted names. "Issuer of Patient ID" also
                            // ends with "Patient ID", so its check must come after the two-word
                            // check to override it.
                            int spaces = 1;
                            if (nextItem.EndsWith("Patient Name") || 
                                nextItem.EndsWith("Patient ID") || 
                                nextItem.EndsWith("Birth Date") || 
                                nextItem.EndsWith("Patient Age") || 
                                nextItem.EndsWith("Accession Number") || 
                                nextItem.EndsWith("Referring Physician") ||
                                nextItem.EndsWith("Study Description"))
                            {
                                spaces = 2;
                            }
                            if (nextItem.EndsWith("Study Instance UID"))
                            {
                                spaces = 3;
                            }
                            if (nextItem.EndsWith("Issuer of Patient ID"))
                            {
                                spaces = 4;
                            }
                            int spaceIndex = nextItem.Length;
                            for (; spaces > 0; spaces--)
                            {
                                // Walks back one space per word of the name. If there are too few
                                // spaces, the whole fix is abandoned.
                                spaceIndex = nextItem.LastIndexOf(' ', spaceIndex - 1);
                                if (spaceIndex < 0)
                                    return false;
                            }
                            // The words before the name form the previous attribute's value, so
                            // "abc Patient Name" gives value "abc" and name "Patient Name".
                            lastFields.Add(nextItem.Substring(0, spaceIndex).Trim());
                            lastFields.Add(nextItem.Substring(spaceIndex + 1).Trim());
                            lastItem = lastItem.Remove(0, valueIndex + 1);
                        }
                    }
                }

                // need a non-empty number of items multiple of repetitions, else let fix fail
                if (lastFields.Count > 0 && lastFields.Count % d.mRepetitions == 0)
                {
                    // Because the merged field is the last one, removing it and appending its
                    // parts keeps the field order.
                    e.mContent.RemoveAt(lastItemIndex - 3);
                    e.mContent.AddRange(lastFields);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attaches the repair delegates and has to run after getEventDescriptions. Each delegate
        /// gets the event by value but shares its mContent list. Changes to mString or mVersion
        /// live only in the delegate's copy, so every delegate re-serialises and calls updateDB
        /// itself.
        /// </summary>
        public void initFixup()
        {
            // for all events with fixup => FixupCode is called for
            // 1. new audit trails with wrong argument count (can't be fixed -> those with fixup == null)
            // 2. old audit trails in wrong format, if they match the expected arument count,
            //    but modified format => here commenting them is a fix

            addFixupCode(1001, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 1001: Client Logged In.	    [ ClientIP, ServerIP, Userid ]
            {
                bool changed = false;

                // Splits the raw string on '|' and rejoins the inner pieces wrapped in bars to
                // rebuild the trace token. If getValueIndex finds that token after ClientIP, the
                // fields from 1 up to it are merged. Example: with the token at field 3, fields 1
                // and 2 become one field joined by a space.
                string[] items = e.mString.Split('|');
                if (items.Length >= 3)
                {
                    // Client IP contains trace prefixes => multi block reconstruct
                    List<string> parts = new List<string>(items);
                    string trace = "|" + String.Join("|", parts.GetRange(1, parts.Count - 2).ToArray()) + "|";
                    int valueIndex = e.getValueIndex(trace);
                    // does Client IP contains trace prefixes? => multi block reconstruct
                    if (valueIndex > d.getFieldIndex("ClientIP"))
                    {
                        string clientIP = String.Join(" ", e.mContent.GetRange(1, valueIndex - 1).ToArray());
                        e.mContent.RemoveRange(1, valueIndex - 1);
                        e.mContent.Insert(1, clientIP);
                        changed = true;
                    }
                }

                if (e.mContent.Count >= 7)
                {
                    // When field 6 starts with '%' and field 3 lacks the "Monitors:" prefix, the
                    // Monitors entry is treated as absent. Field 6 is dropped and a marked value
                    // is inserted at 3, so the field count stays the same.
                    if (e.mContent[6].StartsWith("%") && !e.mContent[3].StartsWith("Monitors:"))
                    {
                        // missing Monitors => set to unknown
                        e.mContent.RemoveAt(6);
                        e.mContent.Insert(3, "Monitors:unknown (added by fixup tool)");
                        changed = true;
                    }
                }

                // A version 1 event with seven fields whose last field holds both "local:" and
                // "OpenGL:" gets two version strings appended, giving nine fields.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 1 && e.mContent.Count == 7)
                {
                    if (e.mContent[6].Contains("local:") && e.mContent[6].Contains("OpenGL:"))
                    {
                        // missing version string => set to unknown
                        e.mContent.Add("7.1.0 (Unknown Build, added by fixup tool)");
                        e.mContent.Add("7.1.0 (Unknown Build, added by fixup tool)");
                        changed = true;
                    }
                }

                // All repairs edit the list first and the event is written once, so several
                // repairs on one event cost one update and count as one change.
                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));
            addFixupCode(1006, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 1006: Get and Load Prefetch List.	    [ [no protocol], StudyInstanceUID ]
            {
                // Applies only when the event has exactly one field more than described. "no
                // protocol" was split on its space, so the two words are joined back into field 0.
                if (d.mContent.Count + 1 == e.mContent.Count)
                {
                    if (e.mContent.Count >= 2)
                    { 
                        if (e.mContent[0] == "no" && e.mContent[1] == "protocol")
                        {
                            e.mContent[0] = "no protocol";
                            e.mContent.RemoveAt(1);
                            e.mString = quoteContent(e.mContent);
                            updateDB(e);
                        }
                    }
                }
            }));
            addFixupCode(1013, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 1013: Image sent.	                    [ DICOM_TAG_NAME, TAG_VALUE, TAG_NAME, TAG_VALUE, [birthday]
            {
                // An event one field short, with five fields and a date in field 4, lost its
                // trailing empty field, so one is appended to reach six.
                if (d.mContent.Count - 1 == e.mContent.Count)
                {
                    if (e.mContent.Count == 5 && e.isBirthday(4))
                    {
                        e.mContent.Add(""); // add missing empty last field
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
            // Shared by IDs 1016, 1017, 1038 and 1039, which have the same tag/value layout.
            FixupCode fixAddOriginal = new FixupCode(delegate (Event e, EventDescription d)
            {
                if (addMissingOriginalTagValue(ref e, d))
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            });
            addFixupCode(1016, fixAddOriginal);   // Auditevent 1016: Image anonymous send.	    [ OriginalTag, OriginalValue, ContentTag, ContentValue ]
            addFixupCode(1017, fixAddOriginal);   // Auditevent 1017: explicit image export.	    [ OriginalTag, OriginalValue, ContentTag, ContentValue ]
            addFixupCode(1028, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 1028: Forwarder: Image sent.	        [ OriginalTag, OriginalValue, ContentTag, ContentValue ]
            {
                // The three repairs run in order on the same list, so later ones see fields the
                // earlier ones inserted. The non-short-circuit |= makes every repair run even
                // after one reports a change.
                bool changed = false;

                changed |= addMissingAccessionBeforeMode(ref e, d);     // add missing empty accession number
                changed |= addMissingOriginalTagValue(ref e, d);        // add missing tag value (inserted empty)
                changed |= removeStudyTimeTagFromEnd(ref e, d);         // remove study time if stored at end (as content is read with no tag-ordering)

                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));

            FixupCode fixGenericAuditEventWithBirthday = new FixupCode(delegate (Event e, EventDescription d)
            {
                // A version 1 event with exactly two fields is relabelled as version 2 with its
                // content untouched, so later lookups match it against the version 2 description.
                // Used for 1035 and 1036.
                if (e.mContent.Count == 2 && e.mVersion == 1)
                {
                    e.mVersion = 2;
                    updateDB(e);
                }
            });
            addFixupCode(1035, fixGenericAuditEventWithBirthday);   // Auditevent 1035: Generic Audit Event.	        [ Message ]
            addFixupCode(1036, fixGenericAuditEventWithBirthday);   // Auditevent 1036: Worklist request received.	    [ AETitle, ClientIP, Successcode, Querystring, [birthday] ]
            addFixupCode(1038, fixAddOriginal);   // Auditevent 1038: Forwarder: Image anonymous near sent.	    [ OriginalTag, OriginalValue, ContentTag, ContentValue ]
            addFixupCode(1039, fixAddOriginal);   // Auditevent 1039: Forwarder: Image explicit near sent.	    [ OriginalTag, OriginalValue, ContentTag, ContentValue ]
            addFixupCode(1050, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 1050: query results received from near AE on forwarder. [OriginalTagName, OriginalTagValue, ContentTagName, ContentTagValue]
            {                   // same fixing code as for event 1028
                bool changed = false;

                changed |= addMissingAccessionBeforeMode(ref e, d);     // add missing empty accession number
                changed |= addMissingOriginalTagValue(ref e, d);        // add missing tag value (inserted empty)
                changed |= removeStudyTimeTagFromEnd(ref e, d);         // remove study time if stored at end (as content is read with no tag-ordering)

                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));
            addFixupCode(2003, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2003: Installed.	                    [ DataLogHostID, LogAlways, ServerLog, OtherLog, Version ]
            {
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 2)
                {
                    if (e.mContent.Count == 7 && e.mContent[2] == "" && e.mContent[3] == "" && e.mContent[4] == "5.7.7.7")
                    {
                        // #7339871 "%|Host:0 Bool:1 Value:0|Value:[<None>]|Value:[<None>]|Value:5.7.7.7"
                        removeFromDB(e);
                    }
                }
            }));
            addFixupCode(2005, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2005: Data Request.	                [ DataSetCount, BytesReceived, MilisecondsQueryTime, MilisecondsCopyTime, DataSetPath, NumberOfImages, PathToHorizont, CalibrationFile, ExceptionCount ]
            {
                // A two-field version 1 event only gets its type changed to 2006; content and
                // version stay as they were.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 1 && e.mContent.Count == 2)
                {
                    e.mEventID = 2006;
                    updateDB(e);
                }
                else if (d.mContent.Count != e.mContent.Count && e.mVersion == 2)
                {
                    // A version 2 event with eight fields, of which fields 1 to 7 are empty, gets
                    // a ninth empty field appended.
                    if (e.mContent.Count == 8 && e.mContent[1] == "" && e.mContent[2] == "" && e.mContent[3] == "" && e.mContent[4] == "" && e.mContent[5] == "" && e.mContent[6] == "" && e.mContent[7] == "")
                    {
                        // #77067  "%|||||||"
                        e.mContent.Add(""); // parameter 9 is missing
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
            addFixupCode(2006, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2006: Data Queued.	                [ DataSetCount, BytesReceived, MilisecondsQueryTime, MilisecondsCopyTime, DataSetPath, NumberOfImages, PathToHorizont, CalibrationFile, ExceptionCount ]
            {
                // Inserting eight empty fields at 1 moves the original second field to index 9,
                // giving ten fields with the two old values at the ends.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 2 && e.mContent.Count == 2)
                {
                    // insert arguments 1-8 as empty
                    for (int i = 0; i < 8; i++)
                        e.mContent.Insert(1, "");
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));
            addFixupCode(2007, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2007: get probe from server XML.	[ ProbeName, ApplicationEntityTitle, SearchKeys, [birthday] ]
            {
                // A four-field version 1 event with a date in field 3 gets an empty fifth field.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 1 && e.mContent.Count == 4)
                {
                    if (e.isBirthday(3))
                    {
                        e.mContent.Add(""); // Search key is missing => add
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
            addFixupCode(2008, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2008: Add missing accession.	        [ StudyInstanceUID,AccessionNumber,PatientID,PatientBirthDate,PatientsName ]
            {
                // A five-field version 1 event with a date in field 3 gets an empty field at 4,
                // which moves the old field 4 to the end.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 1 && e.mContent.Count == 5)
                {
                    if (e.isBirthday(3))
                    {
                        e.mContent.Insert(4, ""); // Insert empty accession!
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
            FixupCode fixQAReceivedLogfile = new FixupCode(delegate (Event e, EventDescription d)      // 2009: "QualityAssurance Report received from" 
            {                   // 2010: "QualityAssurance Annotation received from"
                // Shared by 2009 and 2010; only the merged-QA repair is applied.
                bool changed = false;

                changed |= fixLastQAField(ref e, d);     // merge QA content
                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            });
            addFixupCode(2009, fixQAReceivedLogfile);   
            addFixupCode(2010, fixQAReceivedLogfile);
            addFixupCode(2013, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2013: Receiving Worklist from DB.	    [ QadatalogClient, DBServer, CalledAT, UserID, ImageType, [Extended Info merged into one!] ]
            {
                bool changed = false;

                changed |= fixLastQAField(ref e, d);     // merge QA content
                // Compares field counts modulo the repeat count, as the analysis query does. If a
                // mismatch remains after merging, a "(Order" field is removed together with the
                // following field when that one ends with ')'.
                if (d.mContent.Count % d.mRepetitions != e.mContent.Count % d.mRepetitions)
                {
                    int valueIndex = e.getValueIndex("(Order");
                    // Requiring valueIndex below Count - 1 guarantees a following field exists
                    // before it is read.
                    if (valueIndex >= 0 && valueIndex < e.mContent.Count - 1)
                    {
                        if (e.mContent[valueIndex + 1].EndsWith(")"))
                        { // remove "(Order" ")"
                            e.mContent.RemoveRange(valueIndex, 2);
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));
            addFixupCode(2014, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2014: query results requested from near AE on forwarder. [OriginalTagName, OriginalTagValue, ContentTagName, ContentTagValue]
            {                   // low level encoding changed in version 1.5.0.0. with updater, inserted 0008-0020 tag in bytecoding
                // A two-field version 1 event whose field 0 contains a dot gets an empty field in
                // front, making three.
                if (d.mContent.Count != e.mContent.Count && e.mVersion == 1 && e.mContent.Count == 2)
                {
                    if (e.isUID(0))
                    {
                        // #360185 "||1.2.840.113619.2.5.1762734087.2540.1149504968.459"
                        e.mContent.Insert(0, ""); // insert empty 0008-0020 date
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
            addFixupCode(2019, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2019: Attach Object.	                [ ServerIP, ServerPort, CallingAT, CalledAT, UserID, Success, SearchType, SearchKeys, PatientsName, PatientsID, PatientsBirthDate, lastUpdate, Studydescription, [fmcsArchivingDate] ]
            {
                // A ten-field version 1 event with a date or "unknown" in field 8 and " patient"
                // in field 9 gets an empty field at 9, shifting the old field 9 to the end. Such
                // events without " patient" are left unchanged.
                if (d.mContent.Count != e.mContent.Count)
                {
                    if (e.mVersion == 1 && e.mContent.Count == 10)
                    {
                        if (e.isBirthday(8) || e.mContent[8] == "unknown")
                        {
                            if (e.mContent[9].Contains(" patient"))
                            {
                                // #360057 "||||||1|SOP_INSTANCE_UID|1.3.6.1.4.1.16568.11.00000001110600218662012042813370940184079-0054.dcm||||lud multiple patient"
                                e.mContent.Insert(9, ""); // insert empty study description
                                e.mString = quoteContent(e.mContent);
                                updateDB(e);
                            }
                            // else #24368266 "20021202|unknown|lud multiple patient"
                        }
                    }
                }
            }));
            addFixupCode(2021, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2021: Start D.C.S. (saved / copied object).	[ ServerAET, ServerVersion, MissingUIDViewAction, DicomHostAET, SessionID ]
            {                   // low level encoding changed in version 1.5.3.5. with updater, inserted 0008-0020 tag in bytecoding
                // Unlike most fixups, this one does not compare with the description's count: any
                // four-field version 1 event with a dotted field 0 gets two empty fields in front,
                // making six.
                if (e.mVersion == 1)
                {
                    if (e.mContent.Count == 4)
                    {
                        if (e.isUID(0))
                        {
                            // #28411 "1.2.840.113619.2.5.1762734087.2893.1150721940.347 ignored||"
                            for (int i = 0; i < 2; i++)
                                e.mContent.Insert(0, ""); // insert empty 0008-0020 and empty 0008-0008!
                            e.mString = quoteContent(e.mContent);
                            updateDB(e);
                        }
                    }
                }
            }));
            addFixupCode(2027, new FixupCode(delegate (Event e, EventDescription d)     // Auditevent 2027: PIG iheQuery Received
            {                  
                // Catches version 1 events with more fields than described whose field 2 is
                // exactly "<?xml version=" and whose last field ends with "</Query>" plus a quote.
                // In these, the query's own quotes split it into many fields.
                if (e.mVersion == 1 && d.mContent.Count < e.mContent.Count && e.mContent.Count > 3)
                {
                    // missing quote (") at beginning and at end of query string
                    if (e.mContent[2] == @"<?xml version=" && e.mContent[e.mContent.Count - 1].EndsWith(@"</Query>"""))
                    {
                        // Escapes every quote, then restores the unescaped quote before "<?xml
                        // version=" and after "</Query>", so the whole query reparses as one
                        // quoted field. The event is written only if that yields exactly three
                        // fields.
                        e.mString = e.mString.Replace("\"", "\\\"");
                        e.mString = e.mString.Replace(@"\""<?xml version=", "\"<?xml version=");
                        e.mString = e.mString.Replace(@"</Query>\""", "</Query>\"");
                        e.mContent = parseContent(e.mString);   // reparse
                        if (e.mContent.Count == 3)
                            updateDB(e);
                    }
                }
            }));
            addFixupCode(2029, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2029: Clipboard Copy event.	    [ "| Patient ID | Tag | Patients Name | other args | file" ]
            {
                bool changed = false;
                if (e.mVersion == 1)
                {
                    if (d.mContent.Count != e.mContent.Count)
                    {
                        // The last space-separated word of the raw string, with quotes trimmed, is
                        // located among the fields. The two fields before it must be positive
                        // integers, otherwise the event is left alone.
                        string[] items = e.mString.Split(' ');
                        if (items.Length >= 7)
                        {
                            string lastItem = items[items.Length - 1];
                            lastItem = lastItem.Trim('"');
                            int valueIndex = e.getValueIndex(lastItem);
                            // Patient ID and tag are optional
                            if (valueIndex >= 3 && e.isNaturalNumber(valueIndex - 2) && e.isNaturalNumber(valueIndex - 1))   // only add if 2 natural numbers are present, else there is something else wrong
                            {
                                // With four fields, three empty fields go in at 1; with six fields
                                // and a date at 2, one empty field goes in at 3. Both paths give
                                // seven fields.
                                if (e.mContent.Count == 4)
                                {
                                    for (int i = 0; i < 3; i++)
                                        e.mContent.Insert(1, ""); // insert Patient ID and tag as empty
                                    changed = true;
                                }
                                else if (e.mContent.Count == 6)
                                {
                                    if (e.isBirthday(2))
                                    {
                                        e.mContent.Insert(3, ""); // insert missing Patients name as empty
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    e.mString = quoteContent(e.mContent);
                    updateDB(e);
                }
            }));
            addFixupCode(2034, new FixupCode(delegate (Event e, EventDescription d)      // Auditevent 2034: CServerSCPImpl NSTimer fires s(e).	[ null ] 
            {                   // 2034 redefined from version 1.5.5 to 1.5.5773 with different meaning but same IDs
                                // version 1.5.5 is used by installer > 4.1.0
                if (e.mVersion == 1)
                {
                    // Matches only this exact raw string. parseContent gives it a single field,
                    // and the four empty fields inserted at 0 push that field to fifth place.
                    if (e.mString == @"    DW_DCOM")
                    {
                        for (int i = 0; i < 4; i++)
                            e.mContent.Insert(0, ""); // insert empty 0008-0020  empty 0008-0030 empty 0008-0090 and empty 0008-1030 as in other version  1750 events
                        e.mString = quoteContent(e.mContent);
                        updateDB(e);
                    }
                }
            }));
        }

        //
        // Main
        //
        private SqlConnection mDB;
        /// <summary>
        /// Keyed by event ID and version, since one ID can have several content formats.
        /// </summary>
        private Dictionary<EventKey, EventDescription> mEventDescription;
        /// <summary>
        /// Holds an entry for every described event ID, where null means analysis only. run
        /// iterates this table, so it decides which IDs are processed and in what order.
        /// </summary>
        private Dictionary<int, FixupCode> mEventFixup;
        /// <summary>
        /// Set by initDateRange; fixEvents fetches whole months starting here while the month start
        /// lies before mEndDate.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Counts updates and deletions, including those skipped in DryRun. Per-ID and total
        /// reports are differences of this counter.
        /// </summary>
        private int mChangeCount;
        /// <summary>
        /// Set by checkEventIDPrimaryKey; when true, the temporary index on Event.ID is neither
        /// created nor dropped.
        /// </summary>
        private bool mEventPKExists;

        private TextWriter mLog = Console.Out;

        public FixAuditTrails(string databaseServer)
        {
            mDB = ConnectDB(databaseServer);
            mEventDescription = new Dictionary<EventKey, EventDescription>();
            mEventFixup = new Dictionary<int, FixupCode>();
        }

        private SqlConnection ConnectDB(string server)
        {
            // Uses Windows integrated security against the DicomWebTrace database. A failed open
            // is logged, with an extra hint for a non-local server, and rethrown, so the
            // constructor fails.
            SqlConnection con = new SqlConnection(String.Format(
                    @"Server={0};Database=DicomWebTrace;integrated security=SSPI", server));
            try
            {
                con.Open();
            }
            catch (Exception)
            {
                WriteLine("Error: Can't connect to server " + server);
                if (server != ".")
                {
                    WriteLine("Make sure administrator password is the same on all servers.");
                }
                throw;
            }
            return con;
        }

        private void WriteLine(string msg)
        {
            // Flushes after every message so progress stays visible while long-running commands
            // are executing.
            mLog.WriteLine(msg);
            mLog.Flush();
        }

        /// <summary>
        /// DryRun suppresses every write statement but not the counting; SkipDbCheck only turns off
        /// analyseEvents.
        /// </summary>
        public bool DryRun = false;
        public bool SkipDbCheck = false;

        public void getEventDescriptions()
        {
            WriteLine(String.Format("Reading event descriptions"));

            string query = "select EventTypeID, Description, ContentFormat, Version from DicomWebTrace.dbo.EventDescription order by EventTypeID";
            using (SqlCommand cmd = new SqlCommand(query, mDB))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 0;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // An empty description table raises ApplicationException, which run reports
                    // before aborting.
                    if (!reader.HasRows)
                        throw new System.ApplicationException("Failed to read event descriptions (!reader.HasRows)");

                    while (reader.Read())
                    {
                        EventDescription desc;
                        desc.mEventID = (int)reader[0];
                        desc.mName = reader[1].ToString();
                        desc.mDescription = reader[2].ToString();
                        // The format is split exactly like event content, so field names line up
                        // with event fields by index.
                        desc.mContent = parseContent(desc.mDescription);
                        desc.mVersion = (short)reader[3];
                        // A positive numeric last word is a repeat count, not a field name, and is
                        // removed. Example: "A B C 3" gives fields A, B, C with mRepetitions 3,
                        // while a format ending in a name gives 0.
                        desc.mRepetitions = (desc.mContent.Count > 0) ? toRepetition(desc.mContent[desc.mContent.Count - 1]) : 0;
                        if (desc.mRepetitions > 0)
                            desc.mContent.RemoveAt(desc.mContent.Count - 1);
                        EventKey key = new EventKey(desc.mEventID, desc.mVersion);
                        mEventDescription.Add(key, desc);
                        // no fixing
                        if (!mEventFixup.ContainsKey(desc.mEventID))
                            mEventFixup.Add(desc.mEventID, null);
                    }
                }
            }

            WriteLine(String.Format("Reading event descriptions done"));
        }

        public void fixVersionNumber0()
        {
            // Rewrites every version 0 event as version 1 in one statement, so such events match
            // version 1 descriptions later. In DryRun nothing runs and they are neither counted
            // nor matched.
            int prevCount = mChangeCount;
            if (!DryRun)
            {
                WriteLine("Replacing event version number 0 by 1");
                string cmd = @"update DicomWebTrace.dbo.Event set Version = 1 where Version = 0";
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    mChangeCount += command.ExecuteNonQuery();
                }
                WriteLine(String.Format("Replacing event version number 0 by 1 done - updated {0} events", mChangeCount - prevCount));
            }
        }

        public void checkEventIDPrimaryKey()
        {
            // Only the existence of an index with this name is checked; any returned row counts.
            using (SqlCommand cmd = new SqlCommand("select 1 from sys.indexes where name = 'PK_Event_ID'", mDB))
            {
                if (cmd.ExecuteScalar() != null)
                {
                    mEventPKExists = true;
                    // If index PK_Event_ID exists, then the mgmtd is 4.4.10/4.5.5 or later (i.e. includes primary key constraint on Event table )
                    // In that case we don't have to create and delete unprimary key index IX_Event_ID
                }
            }
        }

        public void createIndexOnIDColumnInEventTable()
        {
            // The index covers the ID column that updateDB and removeFromDB look rows up by. It is
            // skipped in DryRun or when the primary key index exists, and not created again if
            // IX_Event_ID is already present.
            if (!DryRun && !mEventPKExists)
            {
                WriteLine("Creating index on ID column in event table");
                string cmd = @"if not exists (Select * from sysindexes where name like 'IX_Event_ID') begin CREATE INDEX [IX_Event_ID] ON [dbo].[Event]([ID]) end";
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                WriteLine("Creating index on ID column in event table done");
            }
        }

        public void dropIndexOnIDColumnInEventTable()
        {
            // Uses the same conditions as creation. If run fails earlier, its catch blocks skip
            // this step and the index stays.
            if (!DryRun && !mEventPKExists)
            {
                WriteLine("Dropping index on ID column in event table");
                string cmd = @"DROP INDEX [IX_Event_ID] ON [dbo].[Event]";
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                WriteLine("Dropping index on ID column in event table done");
            }
        }

        // optimized to fetch smaller data sets on memory shortage!
        public void initDateRange()
        {
            // Two top(1) queries read the oldest and newest TimeStamp. An empty table leaves both
            // at DateTime.MinValue, so fixEvents loops zero times.
            DateTime[] dates = new DateTime[2];

            for (int i = 0; i < 2; i++)
            {
                string cmd = "select top(1) TimeStamp from Event order by TimeStamp " + ((i == 0) ? "asc" : "desc");
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            dates[i] = (DateTime)reader[0];
                    }
                }
            }

            mStartDate = dates[0];
            mEndDate = dates[1];
            // Rounding the start down to the 1st keeps month windows aligned, so the 17th of a
            // month becomes the 1st of that month.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);     // round first date to beginning of month
        }

        public string getEventDescriptionString(int eventTypeID)
        {
            string eventName = "";
            // Only the version 1 description supplies the name; an ID without one gets an empty
            // name, which is used only in log text.
            EventKey key = new EventKey(eventTypeID, 1); // version starts with 1
            if (mEventDescription.ContainsKey(key))
            {
                eventName = mEventDescription[key].mName;
            }
            return eventName;
        }

        public void analyseEvents(int eventTypeID, bool before)
        {
            if (SkipDbCheck)
                return;

            string eventName = getEventDescriptionString(eventTypeID);
            WriteLine(String.Format("Analizing database event ID {0} ({1}){2}", eventTypeID, eventName, before ? "" : " after fixing"));

                // The CTE compares getnumwords of each event's content with that of its format,
                // less one when the format's last character is numeric. An event counts as wrong
                // when the counts differ, or, with a repeat count, when they differ modulo that
                // count. Here the repeat count is taken from the format's final character only.
                string statement = @" with Trace_CTE(ID, NumActual, NumExpected, Repetitions) as 
 ( 
	select ID, 
	DicomWebDB.dbo.getnumwords(Content), 
	DicomWebDB.dbo.getnumwords(ContentFormat) - (case when ISNUMERIC(RIGHT(ContentFormat, 1)) = 1 then 1 else 0 end), 
	case when ISNUMERIC(RIGHT(ContentFormat, 1)) = 1 then CONVERT(int, RIGHT(ContentFormat, 1)) else 0 end 
	from Event t 
	join DicomWebTrace.dbo.EventDescription d on t.EventTypeID = d.EventTypeID 
	                                                          and t.[Version] = d.[Version]
 ) 
select 
    COUNT(*) 
from 
    DicomWebTrace.dbo.Event t
    join DicomWebTrace.dbo.EventDescription d on t.EventTypeID = d.EventTypeID 
                                                 and t.[Version] = d.[Version]
    join Trace_CTE tt on tt.ID = t.ID 
where 
  (
     (tt.Repetitions = 0 and tt.NumActual <> tt.NumExpected) 
       or 
        (
         tt.Repetitions > 0
         and ( tt.NumActual % tt.Repetitions <>  tt.NumExpected % tt.Repetitions)
        )
    ) and t.EventTypeID = @EventTypeID";

            using (SqlCommand command = new SqlCommand(statement, mDB))
            {
                command.CommandType = CommandType.Text;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("EventTypeID", eventTypeID);
                // The count is only logged; it has no say in which events fixEvents visits.
                int count = (int)command.ExecuteScalar();
                WriteLine(String.Format("Database contains {0} events of ID {1} with wrong argument count{2}", count, eventTypeID, before ? "" : " now"));
            }
        }

        public List<Event> getEvents(int eventTypeID, DateTime month)
        {
            List<Event> events = new List<Event>();
            WriteLine(String.Format("    Reading events with ID {0} from {1}", eventTypeID, month.ToString("MMMM yyyy")));
            // The window is half-open, from the month start up to but not including the next month
            // start, so each event falls into exactly one month.
            DateTime end = month.AddMonths(1);
            string query = "select ID, EventTypeID, Content, Version from DicomWebTrace.dbo.Event where EventTypeID = @EventTypeID and TimeStamp >= @StartTime and TimeStamp < @EndTime";
            using (SqlCommand cmd = new SqlCommand(query, mDB))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("EventTypeID", eventTypeID);
                cmd.Parameters.AddWithValue("StartTime", month);
                cmd.Parameters.AddWithValue("EndTime", end);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Event e;
                        // These unboxing casts need exact column types (bigint, int, smallint) or
                        // they throw InvalidCastException.
                        e.mKey = (long)reader[0];
                        e.mEventID = (int)reader[1];
                        e.mString = reader[2].ToString();
                        e.mContent = parseContent(e.mString);
                        e.mVersion = (short)reader[3];
                        events.Add(e);
                    }
                }
            }
            return events;
        }

        public EventDescription getEventDescription(Event e)
        {
            // An unknown ID/version pair yields the empty description, which processEvents then
            // skips.
            EventDescription d = EventDescription.EmptyDescription();
            EventKey key = new EventKey(e.mEventID, e.mVersion);
            if (mEventDescription.ContainsKey(key))
            {
                d = mEventDescription[key];
            }
            return d;
        }

        public void processEvents(List<Event> events, FixupCode fixer)
        {
            WriteLine(String.Format("    Processing {0} events", events.Count));

            for (int i = 0; i < events.Count; i++)
            {
                // e is a copy of the list element. The fixup still changes its shared mContent
                // list, but the list of events is discarded after each month.
                Event e = events[i];
                EventDescription d = getEventDescription(e);
                if (!d.isEmpty())
                    fixer(e, d);
            }
        }

        // month based loops optimized to fetch smaller data sets on memory shortage
        public void fixEvents(int eventTypeID, FixupCode fixer)
        {
            string eventName = getEventDescriptionString(eventTypeID);
            WriteLine(String.Format("Checking event ID {0} ({1})", eventTypeID, eventName));
            int prevCount = mChangeCount;

            // Querying one month at a time keeps only that month's events in memory. prevCount
            // turns the global counter into this ID's change count.
            for (DateTime month = mStartDate; month < mEndDate; month = month.AddMonths(1))
            {
                List<Event> events = getEvents(eventTypeID, month);
                processEvents(events, fixer);           // fixes events if needed with fixup code
            }

            WriteLine(String.Format(DryRun ?
                                "Checking event ID {0} ({1}) done - {2} events would have been updated" :
                                "Checking event ID {0} ({1}) done - updated {2} events"
                                , eventTypeID, eventName, mChangeCount - prevCount));
        }

        public void updateDB(Event e)
        {
            if (!DryRun)
            {
                // Type, content and version are written together, so fixups that change only the
                // version or only the type use the same statement.
                string cmd = "update dbo.Event set EventTypeID = @EventTypeID, Content = @Content, Version = @Version where ID = @ID";
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    command.Parameters.AddWithValue("ID", e.mKey);
                    command.Parameters.AddWithValue("EventTypeID", e.mEventID);
                    command.Parameters.AddWithValue("Content", e.mString);
                    command.Parameters.AddWithValue("Version", e.mVersion);
                    command.ExecuteNonQuery();
                }
            }
            mChangeCount++;
        }

        public void removeFromDB(Event e)
        {
            if (!DryRun)
            {
                // Deletes the row by ID and, like updateDB, counts the change even in DryRun.
                string cmd = "delete from dbo.Event where ID = @ID";
                using (SqlCommand command = new SqlCommand(cmd, mDB))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    command.Parameters.AddWithValue("ID", e.mKey);
                    command.ExecuteNonQuery();
                }
            }
            mChangeCount++;
        }

        public void run()
        {
            try
            {
                // The steps depend on this order. Descriptions fill mEventFixup before initFixup
                // attaches delegates. Version 0 is rewritten before events are matched by version.
                // The primary key check comes before index creation, and the date range before any
                // month loop.
                WriteLine(String.Format("Starting to {0} audit trails.", DryRun ? "check" : "fix"));
                mChangeCount = 0;
                getEventDescriptions();
                initFixup();
                fixVersionNumber0();
                checkEventIDPrimaryKey();
                createIndexOnIDColumnInEventTable();
                initDateRange();
                WriteLine("");
                // Every described ID is analysed, but only IDs with a delegate are fixed and
                // analysed again.
                foreach (KeyValuePair<int, FixupCode> pair in mEventFixup)
                {
                    int eventTypeID = pair.Key;
                    FixupCode fixer = pair.Value;
                    if (fixer != null)
                        WriteLine(""); // this is output after outputs for unknown event types
                    analyseEvents(eventTypeID, true);   // before
                    if (fixer != null)
                    {        
                        fixEvents(eventTypeID, fixer);      // checks and fixes events with fixer code
                        analyseEvents(eventTypeID, false);  // after
                        WriteLine("");
                    }
                }
                dropIndexOnIDColumnInEventTable();
                WriteLine("");
                WriteLine(String.Format(DryRun ?
                                        "Checking audit trails done - {0} events would have been updated in total" :
                                        "Fixing audit trails done - updated {0} events in total"
                                        , mChangeCount));
            }
            catch (System.ApplicationException e)
            {
                // Each handler logs and stops. Updates and deletions already executed stay in the
                // database, since each statement runs on its own.
                WriteLine("Error: " + e.Message);
                WriteLine("Aborting fix audit trails.");
            }
            catch (OutOfMemoryException e)
            {
                WriteLine("Out-of-memory error: " + e.Message);
                WriteLine("Aborting fix audit trails.");
            }
            catch (Exception e)
            {
                WriteLine("Error: " + e.Message);
                WriteLine("Aborting fix audit trails.");
            }
        }
    }
}
