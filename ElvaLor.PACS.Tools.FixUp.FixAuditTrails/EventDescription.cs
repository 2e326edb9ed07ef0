/*
 * Describes the expected field layout of one event type and version. mContent holds the field
 * names parsed from the content format, and mRepetitions holds the trailing repeat count, or 0
 * when there is none. EmptyDescription is what lookups return for an unknown type and version.
 * isEmpty detects it, and any other description with no fields, by the empty field list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    partial struct EventDescription
    {
        public int mEventID;
        public string mName;
        public string mDescription;
        public List<string> mContent;
        public short mVersion;
        public int mRepetitions;

        public static EventDescription EmptyDescription()
        {
            EventDescription desc;
            desc.mEventID = 0;
            desc.mName = "<EmptyDescription>";
            desc.mDescription = "";
            desc.mContent = new List<string>();
            desc.mVersion = 0;
            desc.mRepetitions = 0;
            return desc;
        }

        public bool isEmpty()
        {
            return mContent.Count == 0;
        }

        public bool hasEmptyContent(int index)
        {
            if (index < 0 || index >= mContent.Count)
                return false;

            // Both an empty string and the literal "<None>" count as an empty field.
            return mContent[index] == "" || mContent[index] == "<None>";
        }

        public int getFieldIndex(string name)
        {
            return mContent.IndexOf(name);
        }
    }
}
