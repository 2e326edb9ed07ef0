/*
 * Records that a tag was put on a study, using integer study and tag keys plus the creator and
 * creation date. No argument is checked, so a null connection is accepted.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class TagAssignment
    {
    public TagAssignment(SqlConnection originDatabase, int studyKey, int tagKey, int creator, DateTime creationDate)
      {
      OriginDatabase = originDatabase;
      StudyKey = studyKey;
      TagKey = tagKey;
      Creator = creator;
      CreationDate = creationDate;
    }

    public SqlConnection OriginDatabase { get; private set; }
    public int StudyKey { get; private set; }
    public int TagKey { get; private set; }
    public int Creator { get; private set; }
    public DateTime CreationDate { get; private set; }
  }
}
