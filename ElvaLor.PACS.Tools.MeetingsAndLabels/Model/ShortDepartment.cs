/*
 * Pairs a department ID with its name, both fixed at construction; unlike the row records, it
 * keeps no source connection.
 */
using System;
using System.Data.SqlClient;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
  public class ShortDepartment
  {
    public ShortDepartment(int departmentID, string department)
    {
      DepartmentID = departmentID;
      Department = department ?? throw new ArgumentNullException(nameof(department));
    }

    public int DepartmentID { get; private set; }
    public string Department { get; private set; }
  }
}
