/*
 * Holds an event ID and its version number together as one value.
 */
namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    internal struct EventKey
    {
        public EventKey(int e, int ver) { mEventID = e; mVersion = ver; }
        public int mEventID;
        public int mVersion;
    };


}
