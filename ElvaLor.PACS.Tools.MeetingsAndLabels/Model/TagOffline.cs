/*
 * Works like TagAssignment but names the study by its instance UID string rather than an integer
 * key; all values are fixed once the constructor returns.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class TagOffline
  {
    public TagOffline(SqlConnection originDatabase, string studyInstanceUID, int tagKey,
      int creator, DateTime creationDate)
    {
      OriginDatabase = originDatabase;
      // The UID is the only argument that is checked, and a null UID throws ArgumentNullException.
      StudyInstanceUID = studyInstanceUID ?? throw new ArgumentNullException(nameof(studyInstanceUID));
      TagKey = tagKey;
      Creator = creator;
      CreationDate = creationDate;
    }

    public SqlConnection OriginDatabase { get; private set; }
    public string StudyInstanceUID { get; private set; }
    public int TagKey { get; private set; }
    public int Creator { get; private set; }
    public DateTime CreationDate { get; private set; }
  }
}
