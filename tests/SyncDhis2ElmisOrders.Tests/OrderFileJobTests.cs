/*
 * Tests the jobs that read the WAOS CSV into the database (UploadCsvOrder) and the jobs that write
 * orders out as XML (StrapSets, PostXmlOrder_byFacility, PostXmlOrder), plus test.grabOrder's
 * printed sample. Each database test writes CSV rows through SyncFixture.LoadOrders, runs one job,
 * and inspects tables, sync.log, or XML files. Some files land in the fixture folder, which is the
 * current directory, and others in C:\HMIS_ORDERING, which FreshDatabase does not clear. The Row
 * helper is also used by IfsJobTests through a static import.
 */
namespace SyncDhis2ElmisOrders.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using SyncDhis2ElmisOrders.Models;
    using SyncDhis2ElmisOrders.SyncJobs;
    using Xunit;

    // Jobs 1, 5, 6, 7 and 8: the CSV into the database, and the orders out as XML.
    [Collection("Sync")]
    public class OrderFileJobTests
    {
        /// <summary>
        /// The warehouse zone that PostXmlOrder keeps; rows with other zones are left out of its
        /// file.
        /// </summary>
        public const string Jms = "Joint Medical Stores";
        readonly SyncFixture sync;

        public OrderFileJobTests(SyncFixture sync)
        {
            this.sync = sync;
        }

        // A WAOS report row: one line of an order.
        public static string Row(string orderNo, string facility, string zone, string code, string qty)
        {
            // Produces the 17 fields of SyncFixture.Header in order. The dates, district,
            // warehouse and category are fixed, the commodity is "Item " plus the code, and the
            // trailing comma leaves Comment empty. For example, Row("1001", "FAC0001", Jms,
            // "PSM0001", "120") ends in ",PSM0001,Item PSM0001,120,".
            return orderNo + ",2026-11-20,2026-11-21,2026-12-15,Gulu,Bardege," + facility + ",Cycle 6,Routine,Landavel," + zone
                + ",Routine,ANTIMALARIALS," + code + ",Item " + code + "," + qty + ",";
        }

        [Fact]
        public void LoadCsvStagesEveryRowAndLoadsEachOrderAndLineOnce()
        {
            sync.FreshDatabase();
            // A quoted field with a comma and a quote, a row without its last (empty) field, a blank line.
            string[] rows = { Row("1001", "FAC0001", Jms, "PSM0001", "120"), Row("1001", "FAC0001", Jms, "PSM0002", "60").Replace("Item PSM0002", "\"Item, \"\"30s\"\"\""),
                Row("1002", "FAC0002", "Northern Zone", "PSM0004", "40").TrimEnd(','), "" };

            // Loading the same file twice checks that staging keeps every row while headers and
            // lines are not duplicated.
            sync.LoadOrders(rows);
            sync.LoadOrders(rows);

            // Three data rows per load, with the blank line not staged, gives 3 × 2 = 6.
            Assert.Equal(6, sync.Query("SELECT * FROM stgWAOS_Report").Rows.Count);
            var headers = sync.Query("SELECT OrderNo, facilityUid, orderDeadline, warehouseZone, category FROM cOrderHeader ORDER BY OrderNo").Rows;
            Assert.Equal(new object[] { "1001", "FAC0001", "2026-12-15", Jms, "ANTIMALARIALS" }, headers[0].ItemArray);
            Assert.Equal(new object[] { "1002", "FAC0002", "2026-12-15", "Northern Zone", "ANTIMALARIALS" }, headers[1].ItemArray);
            Assert.Equal(2, headers.Count);
            // Lines join their header on both transaction_id and OrderNo.
            var lines = sync.Query("SELECT L.OrderNo, partNo, description, orderQty FROM Lines L INNER JOIN cOrderHeader H ON H.transaction_id = L.transaction_id AND H.OrderNo = L.OrderNo ORDER BY partNo").Rows;
            // The quoted field "Item, ""30s""" must come back unquoted, with its comma and its
            // doubled quotes turned into single quotes.
            Assert.Equal(new[] { "1001 PSM0001 Item PSM0001 120", "1001 PSM0002 Item, \"30s\" 60", "1002 PSM0004 Item PSM0004 40" },
                lines.Cast<System.Data.DataRow>().Select(l => string.Join(" ", l.ItemArray)));
            string log = File.ReadAllText(sync.Folder + "/sync.log");
            // One START per load; the next line expects three "Core Tables" messages per load,
            // including the second load, which adds nothing new.
            Assert.Equal(2, log.Split("SYNC TASK - START").Length - 1);
            Assert.Equal(6, log.Split("INFO: Order data loaded into Core Tables.").Length - 1);
        }

        [Fact]
        public void StrapSetsWritesEveryFacilitysOrderLinesAsProgramOrders()
        {
            sync.FreshDatabase();
            // The line with an empty code must be dropped, which leaves order 1001 with a single
            // line.
            sync.LoadOrders(Row("1001", "FAC0001", Jms, "PSM0002", "60"), Row("1001", "FAC0001", Jms, "", "5"), Row("1002", "FAC0002", Jms, "PSM0004", "40"));

            // Writes file.xml by relative name, so it lands in the fixture folder set as the
            // current directory.
            new StrapSets().generateOrder().Wait();

            List<LandavelOrder.ProgramOrder> orders;
            using (FileStream file = File.OpenRead("file.xml"))
                orders = (List<LandavelOrder.ProgramOrder>)new XmlSerializer(typeof(List<LandavelOrder.ProgramOrder>)).Deserialize(file);
            Assert.Equal(new[] { "1001", "1002" }, orders.Select(o => o.orderNo).OrderBy(o => o));
            LandavelOrder.ProgramOrder order = orders.Single(o => o.orderNo == "1001");
            Assert.Equal(("1001", "FAC0001", Jms, new DateTime(2026, 12, 15)), (order.orderNo, order.facilityUid, order.warehouseZone, order.orderDeadline));
            LandavelOrder.OrderedItem line = Assert.Single(order.OrderedItems);
            Assert.Equal(("PSM0002", "Item PSM0002", 60), (line.partNo, line.description, line.orderQty));
            // The copy in C:\HMIS_ORDERING must be identical, byte for byte as text.
            Assert.Equal(File.ReadAllText("file.xml"), File.ReadAllText(@"C:\HMIS_ORDERING\check.xml"));
        }

        [Fact]
        public void PostXmlOrderByFacilityNestsTheLinesUnderTheirOrder()
        {
            sync.FreshDatabase();
            sync.LoadOrders(Row("1001", "FAC0001", Jms, "PSM0001", "120"), Row("1001", "FAC0001", Jms, "PSM0002", "60"), Row("1001", "FAC0001", Jms, "", "5"), Row("1002", "FAC0002", Jms, "PSM0004", "40"));

            new PostXmlOrder_byFacility().generateOrder().Wait();

            // The job writes to a fixed file name outside the fixture folder.
            var headers = XDocument.Load(@"C:\HMIS_ORDERING\Aug_26.xml").Root.Elements("cOrderHeader");
            Assert.Equal(new[] { "1001", "1002" }, headers.Select(h => h.Element("OrderNo").Value).OrderBy(o => o));
            XElement header = headers.Single(h => h.Element("OrderNo").Value == "1001");
            // This job writes the deadline as day-month-year, unlike PostXmlOrder's
            // year-month-day.
            Assert.Equal(("1001", "FAC0001", "15-12-2026"), (header.Element("OrderNo").Value, header.Element("facilityUid").Value, header.Element("orderDeadline").Value));
            // Lines are nested under their header in order, and the empty-code line is excluded.
            Assert.Equal(new[] { "PSM0001 120", "PSM0002 60" }, header.Elements("Lines").Select(l => l.Element("partNo").Value + " " + l.Element("orderQty").Value));
        }

        [Fact]
        public void GrabOrderPrintsTheSampleTableGroupedByItsColumns()
        {
            // Needs no database: grabOrder prints a sample table it builds itself.
            XElement data = XElement.Parse(SyncFixture.Output(new test().grabOrder));

            Assert.Equal(new[] { "A1", "A2" }, data.Elements("A").Select(a => a.Element("label").Value));
            // Elements("B") flattens over both A elements, so the four entries are A1's B1 and B2
            // followed by A2's B1 and B2.
            Assert.Equal(new[] { "B1: C1 C2 C3", "B2: C1 C2", "B1: C1", "B2: C1 C2" }, data.Elements("A").Elements("B")
                .Select(b => b.Element("label").Value + ": " + string.Join(" ", b.Element("C").Elements("label").Select(c => c.Value))));
        }

        [Fact]
        public void PostXmlOrderWritesOnlyJointMedicalStoresRowsWithACodeAndLogsTheEnd()
        {
            sync.FreshDatabase();
            sync.LoadOrders(Row("1001", "FAC0001", Jms, "PSM0001", "120"), Row("1001", "FAC0001", Jms, "", "5"), Row("1002", "FAC0002", "Northern Zone", "PSM0004", "40"));

            new PostXmlOrder().generateOrder().Wait();

            // Only 1001's coded line qualifies: the empty-code row and the Northern Zone order are
            // skipped.
            XElement order = Assert.Single(XDocument.Load(@"C:\HMIS_ORDERING\ProgramOrders.xml").Root.Elements("Order"));
            Assert.Equal(("1001", "PSM0001", "120", "2026-12-15"), (order.Element("Order_No").Value, order.Element("Code").Value, order.Element("Quantity").Value, order.Element("Order_Deadline").Value));
            Assert.Contains("SYNC TASK - END", File.ReadAllText(sync.Folder + "/sync.log"));
        }
    }
}
