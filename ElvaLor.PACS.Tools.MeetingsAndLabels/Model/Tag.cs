/*
 * Holds one tag row as a read-only record, with the same three interfaces as Meeting and the
 * connection it was read from.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class Tag : IByKeyIdentifiable, IByGuidIdentifiable, ITimestampable
  {
    public Tag(SqlConnection originDatabase, int key, string tagName, int? userID,
      int? meetingKey, Guid? guid, DateTime? timestamp)
    {
      OriginDatabase = originDatabase;
      Key = key;
      TagName = tagName ?? throw new ArgumentNullException(nameof(tagName));
      UserID = userID;
      // The meeting key and the user ID are optional and stored as null when absent; only the tag
      // name is checked for null.
      MeetingKey = meetingKey;
      Guid = guid;
      Timestamp = timestamp;
    }

    public SqlConnection OriginDatabase { get; private set; }

    public int Key { get; private set; }

    public string TagName { get; private set; }

    public int? UserID { get; private set; }

    public int? MeetingKey { get; private set; }

    public Guid? Guid { get; private set; }

    public DateTime? Timestamp { get; private set; }
  }
}
