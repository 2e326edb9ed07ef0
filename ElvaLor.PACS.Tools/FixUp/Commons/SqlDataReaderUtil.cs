using System;
using System.Data.SqlClient;
using System.Data;

namespace ElvaLor.PACS.Tools.FixUp.Commons
{
    public static class SqlDataReaderUtil
    {
        /// <summary>
        /// Helper method to retrieve either a 32 or 64 bit values as a 64 bit value from a data reader
        /// </summary>
        /// <param name="reader">SQL data reader with a returned resultset</param>
        /// <param name="column">column within the data set</param>
        /// <returns>int64 containing the value from column</returns>
        public static long GetInt64or32(this SqlDataReader reader, int column)
        {
            return Convert.ToInt64(reader[column]);
        }
        /// <summary>
        /// Get the data type of a given column for a given table
        /// </summary>
        /// <param name="conn">Database instance</param>
        /// <param name="table">Table in database</param>
        /// <param name="columnname">Column name within the table</param>
        /// <returns>typeof() type</returns>
        public static Type GetDataType(SqlConnection conn, string table, string columnname)
        {
            Type t = null;
            // The "where 0 = 1" filter returns no rows, so only the column schema is filled. The
            // table name is inserted unquoted, so callers pass it already bracketed.
            using (SqlCommand cmd = new SqlCommand("select [" + columnname.Replace("]", "]]") + "] from " + table + " where 0 = 1"))
            using (DataTable schemaTable = new DataTable(table))
            {
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(schemaTable);
                foreach(DataColumn dc in schemaTable.Columns)
                {
                    // Exact, case-sensitive match. Returns null when no column matches.
                    if (dc.ColumnName == columnname)
                    {
                        t = dc.DataType;
                        break;
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Make sure the data in the validation table is a 64-bit value if it needs to hold a 64-bit value
        /// </summary>
        /// <param name="conn">sql database connection</param>
        /// <param name="table">validation table to check</param>
        /// <param name="columnname">column in validation table to check</param>
        public static void EnsureDataSize64InValidationTable_Online(SqlConnection conn, string table, string columnname)
        {
            // The Validation column must be bigint only once Image.SOPInstanceKey has become
            // bigint; while the keys are still 32-bit, an int column passes.
            if ((GetDataType(conn, "[DicomWebDB].[dbo].[Image]", "SOPInstanceKey") == typeof(Int64)) &&
                (GetDataType(conn, "[Validation].[dbo].[" + table.Replace("]", "]]") + "]", columnname) == typeof(Int32)))
            {
                throw new ApplicationException(columnname + " in table " + table + " in database Validation has not been updated to bigint.");
            }
        }
        /// <summary>
        /// Make sure the data in the validation table is a 64-bit value if it needs to hold a 64-bit value
        /// </summary>
        /// <param name="conn">sql database connection</param>
        /// <param name="table">validation table to check</param>
        /// <param name="columnname">column in validation table to check</param>
        public static void EnsureDataSize64InValidationTable_Archive(SqlConnection conn, string table, string columnname)
        {
            // Same rule, keyed on the archive's FileMappingID width.
            if ((GetDataType(conn, "[DicomWebArchive].[dbo].[JBFileMappings]", "FileMappingID") == typeof(Int64)) &&
                (GetDataType(conn, "[Validation].[dbo].[" + table.Replace("]", "]]") + "]", columnname) == typeof(Int32)))
            {
                throw new ApplicationException(columnname + " in table " + table + " in database Validation has not been updated to bigint.");
            }
        }
    }
}
