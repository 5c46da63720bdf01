/*
 * Shares one setup across the "Sync" collection: a temporary working folder, an IfsServer on a
 * free loopback port, and Config settings pointing the program at both. FreshDatabase creates a
 * new database file from LANDAVEL_IFS.sql and switches the connection string to it, so it must run
 * before LoadOrders or Query in each test. LoadOrders writes the CSV and runs the real upload job,
 * Query runs SQL with @p0, @p1… parameters, and Output captures what an action prints.
 */
namespace SyncDhis2ElmisOrders.Tests
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Ifs;
    using SyncDhis2ElmisOrders.Properties;
    using Xunit;

    // The settings, the working folder and the database are shared: the tests run one after another.
    [CollectionDefinition("Sync")]
    public class SyncCollection : ICollectionFixture<SyncFixture> { }

    public class SyncFixture : IDisposable
    {
        /// <summary>
        /// The 17 columns Row fills, written as the first CSV line.
        /// </summary>
        public const string Header = "Order_No,Date_Order_Entered,Date_Order_Prepared,Order_Deadline,District,SubCounty,Facility,cycle,OrderType,Warehouse,Warehouse_Zone,Routine,Category,Code,Commodity,Quantity,Comment";

        /// <summary>
        /// A new GUID per fixture, so separate test runs never share a folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SyncDhis2ElmisOrders.Tests." + Guid.NewGuid().ToString("N"));
        public readonly IfsServer Ifs;
        /// <summary>
        /// Counts databases so each FreshDatabase call gets a new file, for example
        /// LANDAVEL_IFS1.db then LANDAVEL_IFS2.db, without deleting older ones.
        /// </summary>
        int databases;

        public SyncFixture()
        {
            Directory.CreateDirectory(Folder);
            // Process-wide, so jobs that write by relative name, such as file.xml, land in the
            // folder.
            Environment.CurrentDirectory = Folder;
            // Port 0 makes the OS pick a free port. It is read and released before IfsServer binds
            // it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string prefix = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Ifs = new IfsServer(prefix, Path.Combine(AppContext.BaseDirectory, "stock.csv"));
            Config.Default["filePath"] = Path.Combine(Folder, "orders.csv");
            Config.Default["log_url"] = Path.Combine(Folder, "sync.log");
            // These paths match the routes IfsServer's Serve loop recognises.
            Config.Default["ifs_order_url"] = prefix + "webservices/CCreateDhisOrderMangement";
            Config.Default["ifs_stock_url"] = prefix + "webservices/GetStockDetails";
        }

        // A new database from the schema, with these IFS customers (customerId, facility code, ...),
        // and no XML file or log left from an earlier test.
        public void FreshDatabase(params string[] customers)
        {
            // Removes the XML files in the folder and the log. File.Delete does not throw when the
            // log does not exist yet.
            foreach (string written in Directory.GetFiles(Folder, "*.xml").Append(Config.Default.log_url))
                File.Delete(written);
            string file = Path.Combine(Folder, "LANDAVEL_IFS" + ++databases + ".db");
            SqlCmd.RunScript(file, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LANDAVEL_IFS.sql")));
            Config.Default["LANDAVEL_IFSConnectionString"] = "Data Source=" + file;
            // Arguments are taken in pairs, one row per pair: ("PSM10001", "FAC0001") inserts one
            // customer.
            for (int i = 0; i < customers.Length; i += 2)
                Query("INSERT INTO stgLandavelCustomerData VALUES (@p0, @p1)", customers[i], customers[i + 1]);
        }

        // Loads CSV rows (after the header) through UploadCsvOrder, as the program does.
        public void LoadOrders(params string[] rows)
        {
            // Overwrites the CSV each time, with the header first.
            File.WriteAllLines(Config.Default.filePath, new[] { Header }.Concat(rows));
            // Waits for the asynchronous job, so the rows are loaded when this returns.
            new SyncJobs.UploadCsvOrder().loadCsv().Wait();
        }

        public DataTable Query(string sql, params object[] values)
        {
            var command = new SqlCommand(sql, new SqlConnection(Config.Default.LANDAVEL_IFSConnectionString));
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            var table = new DataTable();
            new SqlDataAdapter { SelectCommand = command }.Fill(table);
            return table;
        }

        // What an action writes to the console.
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored even when the action throws, so later console output is not lost.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            // Closing the listener makes the server's pending GetContextAsync fail, which ends its
            // loop.
            Ifs.Dispose();
        }
    }
}
