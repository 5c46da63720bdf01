/*
 * Builds one combined XML document of orders, grouped by facility and transaction id, and writes
 * it to a fixed file. generateOrder gets the facility list, then each facility's transaction ids.
 * For each pair, GetData loads the matching cOrderHeader and Lines rows as two tables. A nested
 * relation on transaction_id places each header's lines inside it, and each per-transaction
 * DataSet is merged into the Document DataSet, which is written once all facilities are done.
 */
namespace SyncDhis2ElmisOrders.SyncJobs
{
    using SyncDhis2ElmisOrders.Configuration;
    using SyncDhis2ElmisOrders.SyncTasks;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Threading.Tasks;

    class PostXmlOrder_byFacility
    {
        DataTable dt = new DataTable();
        DataSet ds = new DataSet();
        string log_file = SyncDhis2ElmisOrders.Properties.Config.Default.log_url;
        GetOrderMetaData facilityList = new GetOrderMetaData();
        GetTransactionId_byFacility transactionList = new GetTransactionId_byFacility();

        public async Task generateOrder()
        {
            ISerialization dataContractSerializer = new DataContractSerializerUtility();

            await Task.Run(() =>
            {
                DataSet orders = new DataSet("Document");

                //GET FACILITY CODE
                List<string> facilities = facilityList.getFacilities();

                for (int i = 0; i < facilities.Count; i++)
                {
                    string facilityCode = facilities[i];

                    try
                    {
                        //GET TRANSACTION ID
                        List<int> transactions = transactionList.getTransactions(facilityCode);

                        int ii = 0;
                        // A failure for one transaction is logged by stack trace only, and ii
                        // still advances, so the next transaction is tried.
                        while (ii < transactions.Count)
                        {
                            try
                            {
                                int transactionId = transactions[ii];

                                //GENERATE ORDERS
                                DataSet dsResult = GetData(facilityCode, transactionId);

                                //CREATE RELATIONS BETWEEN MAIN ORDER & ORDER LINES
                                DataRelation relation = new DataRelation("relation",
                                    dsResult.Tables["cOrderHeader"].Columns["transaction_id"],
                                    dsResult.Tables["Lines"].Columns["transaction_id"]);
                                // With Nested set, WriteXml writes each Lines row as a child of
                                // the cOrderHeader row with the same transaction_id rather than as
                                // a sibling.
                                relation.Nested = true; // Set this property to True to create a nested XML document

                                // Add relation to the dataset
                                dsResult.Relations.Add(relation);

                                Console.WriteLine(dsResult.GetXml());

                                // Merge copies both tables and the relation into orders; the
                                // tables have no primary keys, so rows are appended and each
                                // transaction adds its header and lines.
                                orders.Merge(dsResult);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.StackTrace);
                            }
                            ii++;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                    }
                }

                //WRITE XML FILE
                try
                {
                    // Written only after every facility is processed, so one failing transaction
                    // does not stop the file; the path is fixed, and an existing file is
                    // overwritten.
                    orders.WriteXml("C:\\HMIS_ORDERING\\Aug_26.xml");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            });
        }

        /// <summary>
        /// Sends two SELECT statements in one batch, which Fill returns as two tables; they are
        /// renamed so the relation and the merged XML use cOrderHeader and Lines. Dates are
        /// converted with style 105, giving dd-mm-yyyy text.
        /// </summary>
        private DataSet GetData(string facility_code, int transaction_id)
        {
            string sqlConn = DatabaseConnection.getLocalConnectionString();

            // The facility code is passed as a parameter, while the transaction id, an int, is
            // written into the text; the Lines query filters on transaction_id alone, not on
            // facility.
            var queryHeaderLines = "SELECT transaction_id, OrderNo, CONVERT(VARCHAR, orderDate, 105) orderDate, CONVERT(VARCHAR, orderPrepDate, 105) orderPrepDate, CONVERT(VARCHAR, orderDeadline, 105) orderDeadline, district, subCounty, facilityUid, cycle, orderType, warehouseZone, routeEmerg, category FROM cOrderHeader WHERE facilityUid= @facilityCode AND transaction_id= " + transaction_id.ToString() + ";" + "SELECT transaction_id, partNo, description, orderQty FROM Lines WHERE partNo != ' ' AND transaction_id= " + transaction_id.ToString() + " ";
            Console.WriteLine(queryHeaderLines);

            SqlCommand Command = new SqlCommand(queryHeaderLines);
            Command.Parameters.AddWithValue("@facilityCode", facility_code);
            using (SqlConnection Connect = new SqlConnection(sqlConn))
            using (SqlDataAdapter RetrieveData = new SqlDataAdapter())
            {
                Command.Connection = Connect;
                RetrieveData.SelectCommand = Command;

                using (DataSet setData = new DataSet("Document"))
                {
                    RetrieveData.Fill(setData);

                    setData.Tables[0].TableName = "cOrderHeader";
                    setData.Tables[1].TableName = "Lines";

                    return setData;
                }
            }
        }
    }
}
