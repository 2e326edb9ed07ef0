/*
 * Holds one audit event row as read from the Event table, with its raw content string and the
 * fields parsed from it. The fixup delegates use its index-checked tests to recognise known
 * malformed layouts. Each test returns false for an index outside mContent instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    struct Event
    {
        public long mKey;
        public int mEventID;
        public string mString;
        public List<string> mContent;
        public short mVersion;

        public bool isNaturalNumber(int index)
        {
            if (index < 0 || index >= mContent.Count)
                return false;

            // Only a positive int counts: "0", negative numbers and text that fails to convert all
            // give false.
            return FixAuditTrails.toRepetition(mContent[index]) > 0;
        }

        public bool isBirthday(int index)
        {
            if (index < 0 || index >= mContent.Count)
                return false;

            DateTime birthday;
            // Needs exactly eight digits that form a real date, so "20021202" passes while
            // "2002-12-02" and "20021302" fail.
            return DateTime.TryParseExact(mContent[index], "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out birthday);
        }

        public bool isUID(int index)
        {
            if (index < 0 || index >= mContent.Count)
                return false;

            string s = mContent[index];
            int len = s.Split('.').Length;
            return len > 1;    // check that is contains dots
        }

        public int getValueIndex(string value)
        {
            // Tries the exact value first, then with one leading '|' removed, then with a trailing
            // '|' removed from that shortened text. So "|abc|" can match "abc|" or "abc", but
            // never "|abc".
            int index = mContent.IndexOf(value);
            if (index >= 0)
                return index;

            if (value.StartsWith("|"))
            {
                value = value.Substring(1, value.Length - 1);
                index = mContent.IndexOf(value);
                if (index >= 0)
                    return index;
            }
            if (value.EndsWith("|"))
            {
                value = value.Substring(0, value.Length - 1);
                index = mContent.IndexOf(value);
                if (index >= 0)
                    return index;
            }
            return -1;
        }
    }
}
