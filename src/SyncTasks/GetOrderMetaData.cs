/*
 * Reads distinct single-column values from the local database: the facility ids in cOrderHeader
 * and the non-empty part numbers in Lines. Both public methods pass their query to GetData, which
 * fills a table and returns the first column of every row as text.
 */
namespace SyncDhis2ElmisOrders.SyncTasks
{
    using SyncDhis2ElmisOrders.Configuration;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    class GetOrderMetaData
    {
        public List<string> getFacilities()
        {
            return GetData("SELECT DISTINCT facilityUid FROM cOrderHeader");
        }

        public List<string> getPartNumbers()
        {
            return GetData("SELECT DISTINCT partNo FROM Lines WHERE partNo IS NOT NULL AND partNo <> ''");
        }

        private List<string> GetData(string query)
        {
            List<string> values = new List<string>();

            using (SqlConnection Connect = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
            using (SqlDataAdapter RetrieveData = new SqlDataAdapter())
            {
                RetrieveData.SelectCommand = new SqlCommand(query, Connect);

                DataTable table = new DataTable();
                RetrieveData.Fill(table);

                foreach (DataRow row in table.Rows)
                {
                    // A NULL facilityUid comes back as DBNull, whose ToString gives an empty
                    // string, so it appears in the list as "".
                    values.Add(row[0].ToString());
                }
            }
            return values;
        }
    }
}
