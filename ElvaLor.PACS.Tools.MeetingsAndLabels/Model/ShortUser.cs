/*
 * Pairs a user ID with a login, both fixed at construction; a null login throws
 * ArgumentNullException.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class ShortUser
  {
    public ShortUser(int userID, string login)
    {
      UserID = userID;
      Login = login ?? throw new ArgumentNullException(nameof(login));
    }

    public int UserID { get; private set; }
    public string Login { get; private set; }
  }
}
