using System.Data.SqlClient;

namespace DRAROTEC.Data.SqlClient
{
    public static class SqlClientUtility
    {
        /// <summary>
        /// True when the query returns at least one row; the reader is closed before returning,
        /// so the connection is free for the next command.
        /// </summary>
        public static bool ExistsRows(SqlConnection connection, string query)
        {
            using (SqlCommand command = new SqlCommand(query, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                return reader.HasRows;
            }
        }
    }
}
