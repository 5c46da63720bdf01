/*
 * Loads an order CSV row by row into the staging table stgWAOS_Report and runs
 * proc_LoadDhis2Orders after every row. loadCsv writes a banner and a start line to the log, then
 * opens one connection for the whole file. It skips the first line as a header along with blank
 * lines, splits each remaining line into fields and inserts the first 17.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SyncDhis2ElmisOrders.Configuration;

namespace SyncDhis2ElmisOrders.SyncJobs
{
    class UploadCsvOrder
    {
        /// <summary>
        /// Read from settings once per process; every call loads this same file.
        /// </summary>
        private static string filePath = Properties.Config.Default.filePath;

        public async Task loadCsv()
        {

            await Task.Run(() =>
            {
                var log_file = Properties.Config.Default.log_url;

                string[] bkline = new string[] { @"
                    ==========================================
                                    ORDER SYNC
                    ==========================================
                    "
                };

                System.IO.File.AppendAllLines(log_file, bkline);
                string[] log_entry = new string[] { System.DateTime.Now.ToString() + " : SYNC TASK - START: ACQUIRING ORDER INFORMATION FROM DHIS2. PLEASE WAIT . . . . . " };

                System.IO.File.AppendAllLines(log_file, log_entry);

                string connectionString = DatabaseConnection.getLocalConnectionString();

                int count = 0;

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    

                    using (StreamReader file = new StreamReader(filePath))
                    {
                        while (!file.EndOfStream)
                        {
                            string textLine = file.ReadLine();

                            // count rises for every line read, so count 0 is the header.
                            // Whitespace-only lines are skipped but still counted.
                            if (count != 0 && textLine.Trim().Length > 0)
                            {

                                // Splits on commas outside quotes; a quoted field loses its quotes
                                // and doubled quotes collapse to one. Example: a,"b,c","d""e"
                                // gives a, b,c and d"e, while a,,b gives a, an empty field and b.
                                string[] tokens = Regex.Matches(textLine, "(?<=^|,)(?:\"((?:[^\"]|\"\")*)\"|([^,]*))")
                                    .Select(field => field.Groups[1].Success ? field.Groups[1].Value.Replace("\"\"", "\"") : field.Groups[2].Value).ToArray();

                                SqlCommand command = new SqlCommand();

                                string query = @"INSERT INTO stgWAOS_Report values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16)";

                                // Always 17 parameters: missing fields become empty strings, and
                                // fields past the seventeenth are dropped. Values bind by position
                                // to the table's columns.
                                for (int i = 0; i < 17; i++)
                                {
                                    command.Parameters.AddWithValue("@p" + i, i < tokens.Length ? tokens[i] : "");
                                }

                                System.Console.WriteLine(query);
                                command.CommandText = query;
                                command.CommandType = System.Data.CommandType.Text;
                                command.Connection = connection;
                                // A failed insert or procedure call ends the load with an
                                // exception, and rows already inserted stay in the table.
                                command.ExecuteNonQuery();

                                // Runs once per inserted row with a log line each time, so a file
                                // of 100 data rows runs the procedure 100 times.
                                SqlCommand command2 = new SqlCommand("EXEC proc_LoadDhis2Orders", connection);
                                command2.ExecuteNonQuery();
                                string[] log_entry_loaded = new string[] { System.DateTime.Now.ToString() + " INFO: Order data loaded into Core Tables." };

                                System.IO.File.AppendAllLines(log_file, log_entry_loaded);
                            }

                            count++;

                        }

                    }
                    connection.Close();
                }

            });

        }

    }
}
