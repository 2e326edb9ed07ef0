/*
 * Holds one meeting row as a read-only record: the constructor copies every argument into a
 * property with a private setter, and nothing in the class changes them later. Each meeting also
 * keeps the SqlConnection it came from.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class Meeting : IByKeyIdentifiable, IByGuidIdentifiable, ITimestampable
  {
    public Meeting(SqlConnection originDatabase, int key, string baseTagName, int? baseTagUserID,
      DateTime startDate, int duration, string recurrence, DateTime? recurrenceEndDate,
      int color, Guid? guid, DateTime? timestamp)
    {
      OriginDatabase = originDatabase;
      Key = key;
      // Only the base tag name is checked, and a null one throws ArgumentNullException. The
      // recurrence string, the connection and every nullable value are stored as given.
      BaseTagName = baseTagName ?? throw new ArgumentNullException(nameof(baseTagName));
      BaseTagUserID = baseTagUserID;
      StartDate = startDate;
      Duration = duration;
      Recurrence = recurrence;
      RecurrenceEndDate = recurrenceEndDate;
      Color = color;
      Guid = guid;
      Timestamp = timestamp;
    }

    public SqlConnection OriginDatabase { get; private set; }

    public int Key { get; private set; }

    public string BaseTagName { get; private set; }

    public int? BaseTagUserID { get; private set; }

    public DateTime StartDate { get; private set; }

    public int Duration { get; private set; }

    public string Recurrence { get; private set; }

    public DateTime? RecurrenceEndDate { get; private set; }

    public int Color { get; private set; }

    public Guid? Guid { get; private set; }

    public DateTime? Timestamp { get; private set; }
  }
}
