using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.CommandLine.DragonFruit;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    internal struct EventDescription
    {
        public int mEventID;
        public String mName;
        public String mDescription;
        public List<String> mContent;
        public int mVersion;
        public int mRepetitions;

        /// <summary>
        /// The event ID of 0 is what marks a description as empty.
        /// </summary>
        public static EventDescription EmptyDescription()
        {
            EventDescription description;

            description.mEventID     = 0;
            description.mName        = null;
            description.mDescription = null;
            description.mContent     = null;
            description.mVersion     = 0;
            description.mRepetitions = 0;

            return description;
        }

        public bool isEmpty() { return (mEventID == 0); }

        public int getFieldIndex(String description) { return mContent.IndexOf(description); }

        /// <summary>
        /// Returns true at the field's own index, or at a later index that falls in the same slot
        /// of the repeating layout. For example, with mRepetitions 4 and the field at 2, indices 2,
        /// 6 and 10 match, but 0 and 3 do not. An mRepetitions of 0 matches only the exact index.
        /// mContent must not be null.
        /// </summary>
        public bool isField(String description, int ix)
        {
            if (ix < 0)
                return false;

            int fixedIndex = getFieldIndex(description);

            if (fixedIndex < 0)
                return false;

            return (
                   (ix == fixedIndex)
                || (mRepetitions > 0 && ix >= fixedIndex && (ix % mRepetitions) == (fixedIndex % mRepetitions))
            );
        }


    };

    internal struct EventKey
    {
        public EventKey(int e, int ver) { mEventID = e; mVersion = ver; }
        public int mEventID;
        public int mVersion;
    };

    internal struct Event
    {
        public long mKey;
        public int mEventID;
        public String mString;
        public List<String> mContent;
        public int mVersion;

        public int getValueIndex(String value) { return mContent.IndexOf(value); }

        /// <summary>
        /// An empty string counts as a natural number. There is no sign or length check, so the
        /// value may be too large for int.
        /// </summary>
        public bool isNaturalNumber(int ix)
        {
            if (ix < 0 || ix >= mContent.Count)
                return false;

            String s = mContent[ix];

            for (int i = 0; i < s.Length; i++)
                if (s[i] < '0' || s[i] > '9')
                    return false; 

            return true;
        }

        public bool isBirthday(int ix)
        {
            if (ix < 0 || ix >= mContent.Count)
                return false;

            String s = mContent[ix];

            // A null entry throws on Length inside the try, so it yields false.
            try
            {
                // Any eight characters that parse as Int32 pass.
                if (s.Length == 8) { Convert.ToInt32(s); return true; }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Only digits and dots are allowed. An empty string passes.
        /// </summary>
        public bool isUID(int ix)
        {
            if (ix < 0 || ix >= mContent.Count)
                return false;

            String s = mContent[ix];

            for (int i = 0; i < s.Length; i++)
                if ( (s[i] < '0' || s[i] > '9') && s[i] != '.' )
                    return false;

            return true;
        }
        
    };

}
