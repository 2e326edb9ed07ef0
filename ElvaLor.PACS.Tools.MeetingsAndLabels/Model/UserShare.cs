/*
 * Stores one share entry as two char codes, each with an integer, plus the source connection. All
 * values are fixed at construction and passed through unchecked.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class UserShare
    {
    public UserShare(SqlConnection originDatabase, char keyType, int key, char type, int id)
    {
      OriginDatabase = originDatabase;
      KeyType = keyType;
      Key = key;
      Type = type;
      ID = id;
    }
    public SqlConnection OriginDatabase { get; private set; }
    public char KeyType { get; private set; }
    public int Key { get; private set; }
    public char Type { get; private set; }
    public int ID { get; private set; }
  }
}
