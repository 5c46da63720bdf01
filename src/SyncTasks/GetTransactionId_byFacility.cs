/*
 * Lists the transaction_id of every cOrderHeader row whose facilityUid equals the given code. The
 * code is bound as a parameter rather than pasted into the SQL, and the command runs on a fresh
 * connection that the adapter opens for the fill.
 */
namespace SyncDhis2ElmisOrders.SyncTasks
{
    using SyncDhis2ElmisOrders.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    class GetTransactionId_byFacility
    {
        public List<int> getTransactions(string facilityCode)
        {
            List<int> transactions = new List<int>();

            SqlCommand Command = new SqlCommand("SELECT transaction_id FROM cOrderHeader WHERE facilityUid = @facilityCode");
            Command.Parameters.AddWithValue("@facilityCode", facilityCode);

            using (SqlConnection Connect = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
            using (SqlDataAdapter RetrieveData = new SqlDataAdapter())
            {
                Command.Connection = Connect;
                RetrieveData.SelectCommand = Command;

                DataTable table = new DataTable();
                RetrieveData.Fill(table);

                foreach (DataRow row in table.Rows)
                {
                    // Convert.ToInt32 throws on a NULL transaction_id (DBNull) and on a value
                    // outside the int range.
                    transactions.Add(Convert.ToInt32(row["transaction_id"]));
                }
            }
            return transactions;
        }
    }
}
