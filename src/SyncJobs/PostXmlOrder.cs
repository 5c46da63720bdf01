/*
 * Exports order rows of the stgWAOS_Report staging table to XML and writes a completion entry to
 * the log file. generateOrder runs the work on a thread-pool task. GetData selects the rows whose
 * warehouse zone is Joint Medical Stores and whose Code is not empty, and that table is renamed
 * Order inside a DHIS2-Order DataSet. The DataSet is written to a fixed file path and also
 * rendered to a string, and then two log lines are appended.
 */
namespace SyncDhis2ElmisOrders.SyncJobs
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading.Tasks;
    using SyncDhis2ElmisOrders.Configuration;
    using SyncDhis2ElmisOrders.Models;

    class PostXmlOrder
    {
        DataTable dt = new DataTable();
        DataSet ds = new DataSet();
        string log_file = SyncDhis2ElmisOrders.Properties.Config.Default.log_url;

        /// <summary>
        /// Nothing here catches exceptions, so a failure in the query, the file write or the log
        /// append surfaces to whoever awaits the returned task.
        /// </summary>
        public async Task generateOrder()
        {
            await Task.Run(() =>
            {
                WaosXmlOrder xmlFile = new WaosXmlOrder();

                DataSet dataset = new DataSet("DHIS2-Order");

                DataTable sourceTable = GetData("SELECT Order_No, Date_Order_Entered, Date_Order_Prepared, CONVERT(DATE, Order_Deadline) as Order_Deadline, District, SubCounty, Facility, cycle, OrderType, Warehouse, Warehouse_Zone, Routine, Category, Code, Commodity, Quantity, Comment" +
                    " FROM[LANDAVEL_IFS].[dbo].[stgWAOS_Report] WHERE [Warehouse_zone] = 'Joint Medical Stores' AND Code != '' ");

                dataset.Tables.Add(sourceTable);
                dataset.Tables[0].TableName = "Order";
                // WriteXml with a path overwrites any existing file and writes no schema, so each
                // row becomes an Order element with one child per column.
                dataset.WriteXml(@"C:\HMIS_ORDERING\ProgramOrders.xml");

                StringWriter stringWriter = new StringWriter();

                dataset.WriteXml(stringWriter, XmlWriteMode.IgnoreSchema);

                string soapoutput = stringWriter.ToString();

                string[] log_entry = new string[] { DateTime.Now.ToString() + " : SYNC TASK - END: ALL LANDAVEL ORDER DATA HAS BEEN DOWNLOADED SUCCESSFULLY. AWAITING EXIT . . . . . " };
                // The log path comes from the log_url setting, and AppendAllLines creates the file
                // if it does not exist.
                File.AppendAllLines(log_file, log_entry);

                string[] log_entry_end = new string[] { " : *********************************************************************************************************************************" };
                File.AppendAllLines(log_file, log_entry_end);
            });
        }

        /// <summary>
        /// Fill opens and closes the connection itself; the query text is run exactly as given,
        /// with no parameters.
        /// </summary>
        private DataTable GetData(string query)
        {
            SqlCommand CommandFetchData = new SqlCommand(query);

            using (SqlConnection Connect = new SqlConnection(DatabaseConnection.getLocalConnectionString()))

            using (SqlDataAdapter RetrieveData = new SqlDataAdapter())
            {
                CommandFetchData.Connection = Connect;
                RetrieveData.SelectCommand = CommandFetchData;

                using (var table = new DataTable())
                {
                    RetrieveData.Fill(table);
                    return table;
                }
            }
        }
    }
}
