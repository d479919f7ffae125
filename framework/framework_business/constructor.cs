using System.Collections;
using System.Data;
using System.Data.SqlClient;
using MySqlConnector;

namespace framework_business
{
    /// <summary>Schema of the installation database (information_schema), for custom data sources.</summary>
    public static class constructor
    {
        /// <summary>A column of a table, bound by its fieldName.</summary>
        public class TableField { public string fieldName { get; set; } = ""; }

        /// <summary>Tables and views of the database: Tables[0] has the column tableName.</summary>
        public static DataSet GetTables()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(xData.GetCustomTypedTable("SELECT TABLE_NAME AS tableName FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME", false));
            return ds;
        }

        /// <summary>The columns of table (TableField items). The SqlCommand stays untouched: the data is in MariaDB.</summary>
        public static ArrayList GetTableFields(string table, ref SqlCommand command, bool central)
        {
            ArrayList list = new ArrayList();
            using (MySqlConnection con = xData.Open(central))
            using (MySqlCommand cmd = xData.Command(con, "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t ORDER BY ORDINAL_POSITION"))
            {
                cmd.Parameters.AddWithValue("@t", table);
                using (MySqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) list.Add(new TableField { fieldName = r.GetString(0) });
            }
            return list;
        }
    }
}
