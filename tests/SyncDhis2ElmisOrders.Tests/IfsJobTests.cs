/*
 * Tests RampClass.CallWebService, GetWarehouseStock.GetWarehouseStockData and
 * PostDhis2Orders.GenerateDhis2Order against the IfsServer that the shared SyncFixture starts.
 * Each test first builds a fresh database and loads CSV orders through the fixture, then checks
 * console output, database rows and the server's AcceptedOrders list. Failure paths point a
 * setting, or a private static field reached by reflection, at a path the server does not serve,
 * and restore it in a finally block so later tests in the collection see the working address.
 */
namespace SyncDhis2ElmisOrders.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using SyncDhis2ElmisOrders.Properties;
    using SyncDhis2ElmisOrders.SyncJobs;
    using Xunit;
    using static OrderFileJobTests;

    // Jobs 2, 3 and 4, against the IFS stand-in.
    [Collection("Sync")]
    public class IfsJobTests
    {
        readonly SyncFixture sync;

        public IfsJobTests(SyncFixture sync)
        {
            this.sync = sync;
        }

        [Fact]
        public void CallWebServicePrintsTheOrdersIfsAcceptedAndThrowsForAnAddressNotServed()
        {
            // Registers FAC0001 as an IFS customer so that its order can be posted; the third test
            // shows that an order from a facility with no customer is not posted.
            sync.FreshDatabase("PSM10001", "FAC0001");
            sync.LoadOrders(Row("1001", "FAC0001", Jms, "PSM0001", "120"));
            new PostDhis2Orders().GenerateDhis2Order();
            // The reference IFS returned for the order, read back from the first header row.
            string posted = sync.Query("SELECT orderRef FROM cOrderHeader").Rows[0][0].ToString();

            // The server builds GetStuffResult in whatever namespace the request's operation used,
            // so this namespace is the one RampClass sends. Single throws if the element is
            // missing or repeated.
            XElement result = XDocument.Parse(SyncFixture.Output(new RampClass().CallWebService)).Descendants(XName.Get("GetStuffResult", "http://mynamespace.com")).Single();

            Assert.Contains(posted, result.Elements().Select(e => e.Value));
            // The server lists accepted references in the order it accepted them. The server is
            // shared across tests, so the list can include orders from earlier tests, and the
            // reply must match all of it.
            Assert.Equal(sync.Ifs.AcceptedOrders, result.Elements().Select(e => e.Value));

            // The address is a private static field rather than a setting. Changing it affects
            // every later RampClass call, which is why the finally block restores it.
            FieldInfo apiUrl = typeof(RampClass).GetField("_apiUrl", BindingFlags.NonPublic | BindingFlags.Static);
            string served = (string)apiUrl.GetValue(null);
            apiUrl.SetValue(null, served.Replace("CCreateDhisOrderMangement", "NoSuchService"));
            try
            {
                // The server answers 404 for an unknown path; the test only needs some exception
                // to escape.
                Assert.ThrowsAny<Exception>(() => new RampClass().CallWebService());
            }
            finally
            {
                apiUrl.SetValue(null, served);
            }
        }

        [Fact]
        public void GetWarehouseStockDataLoadsIfsStockOfTheOrderedPartsOnlyAndReportsAFailedCall()
        {
            sync.FreshDatabase();
            // Only the first ordered part should yield stock rows: PSM9999 is not in stock.csv,
            // one code is empty and one holds XML special characters.
            sync.LoadOrders(Row("1001", "FAC0001", Jms, "PSM0001", "120"), Row("1001", "FAC0001", Jms, "PSM9999", "5"), Row("1001", "FAC0001", Jms, "", "5"), Row("1001", "FAC0001", Jms, "PSM&<1>", "5"));
            // Formats the expected rows the way the query values print: quantity through decimal
            // and date through DateTime in the current culture.
            var stocked = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "stock.csv")).Where(l => l.StartsWith("PSM0001,"))
                .Select(l => "PSM0001 " + decimal.Parse(l.Split(',')[2]) + " " + DateTime.Parse(l.Split(',')[3]).ToString()).OrderBy(s => s);

            // Run once beforehand, so the second run checks that rerunning prints no exception and
            // does not duplicate stock rows.
            new GetWarehouseStock().GetWarehouseStockData();
            Assert.DoesNotContain("Exception", SyncFixture.Output(new GetWarehouseStock().GetWarehouseStockData));

            foreach (string table in new[] { "stgLandavelStockData", "cLandavelStockData" })
            {
                Assert.Equal(stocked, sync.Query("SELECT part_number, qty, expiry_date FROM " + table).Rows.Cast<DataRow>()
                    .Select(r => r[0] + " " + r[1] + " " + r[2]).OrderBy(s => s));
            }

            // The job reports the 404 on the console rather than throwing, since Output would
            // otherwise rethrow and fail the test.
            Assert.Contains("(404) Not Found", NotServed("ifs_stock_url", () => new GetWarehouseStock().GetWarehouseStockData()));
        }

        // What an action prints while the setting points at a service that is not served.
        static string NotServed(string setting, Action action)
        {
            string served = (string)Config.Default[setting];
            // For example ".../webservices/GetStockDetails" becomes
            // ".../webservices/NoSuchServiceGetStockDetails", a path the server does not route.
            Config.Default[setting] = served.Replace("/webservices/", "/webservices/NoSuchService");
            try
            {
                return SyncFixture.Output(action);
            }
            finally
            {
                Config.Default[setting] = served;
            }
        }

        [Fact]
        public void GenerateDhis2OrderRecordsIfsAnswerOnEachPostedOrderAndReportsAFailedPost()
        {
            sync.FreshDatabase("PSM10001", "FAC0001", "PSM10002", "FAC0002");
            // Order 1000 has no customer, 1002 includes a part IFS rejects, and 1003 carries
            // ampersands and angle brackets in its text.
            sync.LoadOrders(Row("1000", "FAC0009", Jms, "PSM0001", "10"),
                Row("1001", "FAC0001", Jms, "PSM0001", "120"), Row("1001", "FAC0001", Jms, "PSM0002", "60"),
                Row("1002", "FAC0002", "Northern Zone", "PSM0004", "40"), Row("1002", "FAC0002", "Northern Zone", "PSM9999", "5"),
                Row("1003", "FAC0001", Jms, "PSM0003", "10").Replace("Gulu", "Gulu & Omoro").Replace("Item PSM0003", "Syringes & <needles>"));

            string output = SyncFixture.Output(new PostDhis2Orders().GenerateDhis2Order);

            Assert.Single(output.Split(Environment.NewLine), l => l.Contains("Exception:")); // FAC0009's: it has no IFS customer
            var orders = sync.Query("SELECT OrderNo, orderRef, orderStatus, orderStatusMessage FROM cOrderHeader ORDER BY OrderNo").Rows;
            // Order 1000 was never posted, so it has no reference, status or message.
            Assert.Equal(new object[] { "1000", DBNull.Value, DBNull.Value, DBNull.Value }, orders[0].ItemArray);
            // 1001 and 1003 were accepted and get status 1. The values are longs because the test
            // database returns integers as Int64.
            Assert.Equal((1L, 1L), (orders[1]["orderStatus"], orders[3]["orderStatus"]));
            // The two most recent acceptances are compared as sets, since the test does not fix
            // which order is posted first.
            Assert.Equal(sync.Ifs.AcceptedOrders.TakeLast(2).Order(), new[] { orders[1]["orderRef"], orders[3]["orderRef"] }.Order());
            // Status 2 marks the FAILED answer, and the next line checks that IFS's statusMessage
            // was stored.
            Assert.Equal(2L, orders[2]["orderStatus"]);
            Assert.Contains("PSM9999 is not in the warehouse's stock list", orders[2]["orderStatusMessage"].ToString());

            Assert.Contains("(404) Not Found", NotServed("ifs_order_url", () => new PostDhis2Orders().GenerateDhis2Order()));
        }
    }
}
